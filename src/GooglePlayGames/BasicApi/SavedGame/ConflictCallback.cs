namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// A callback to be called when a conflict is detected. It gives the client a
	/// chance to resolve the conflict so they don't get passed the data with the
	/// actual call to SavedGameClient.OpenWithCallbacks
	/// </summary>
	/// <param name="resolver">An IConflictResolver the client can use to resolve
	/// the conflict.</param>
	/// <param name="original">The Current saved game metadata.</param>
	/// <param name="originalData">The contents of the current saved game.</param>
	/// <param name="unmerged">The metadata for the saved game which needs conflict
	/// resolution.</param>
	/// <param name="unmergedData">Contents of the uncommitted, unmerged change, if
	/// prefetchDataOnConflict was true.</param>
	public delegate void ConflictCallback(IConflictResolver resolver,
		                                 ISavedGameMetadata original,
		                                 byte[] originalData,
		                                 ISavedGameMetadata unmerged,
		                                 byte[] unmergedData);
}
