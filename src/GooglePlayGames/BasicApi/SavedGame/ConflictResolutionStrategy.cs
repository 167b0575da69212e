/*
 * Chooses which saved game wins a conflict: the one with the longest playtime, the original, or
 * the unmerged one. UseLongestPlaytime is 0 and so the default.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Conflict resolution strategies, used by the method
	/// SavedGameClient.OpenWithManualConflictResolution and
	/// SavedGameClient.OpenWithAutomaticConflictResolution
	/// when a conflict is detected when opening a saved game.
	/// </summary>
	public enum ConflictResolutionStrategy
	{
		UseLongestPlaytime = 0,
		UseOriginal = 1,
		UseUnmerged = 2
	}
}
