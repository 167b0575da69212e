namespace GooglePlayGames.BasicApi
{
	/// Leaderboard start options.
	public enum LeaderboardStart
	{
		/// Indicates you want the leaderboard to start at the top and go
		/// untill you ask to stop.
		TopScores = 1,

		/// Indicates you want to start up and down from the currently
		/// signed in player.
		PlayerCentered = 2
	}
}
