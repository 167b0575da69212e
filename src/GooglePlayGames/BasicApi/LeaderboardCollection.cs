/*
 * Leaderboard scope values start at 1, so the default value of 0 matches no member.
 */
namespace GooglePlayGames.BasicApi
{
	/// Enumeration of supported leaderboard collections.
	public enum LeaderboardCollection
	{
		Public = 1,
		Social = 2
	}
}
