/*
 * Score periods are numbered 1 to 3, so zero matches no member.
 */
namespace GooglePlayGames.BasicApi
{
	/// <summary>
	/// Enumeration of the time span for scores that will be retrieved.
	/// </summary>
	public enum LeaderboardTimeSpan
	{
		Daily = 1,
		Weekly = 2,
		AllTime = 3
	}
}
