namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Interface provided to a ConflictCallback when two devices have a newer
	/// version of a saved game and need to resolve the conflict, so the clients
	/// can communicate their choice back to the native saved game code.
	/// </summary>
	public interface IConflictResolver
	{
		/// <summary>
		/// Choose the Metadata which will be used on all copies of the game.
		/// <example> This method chooses the unmerged metadata, if it is not null,
		/// otherwise, it chooses the original metadata:
		/// <code>
		/// if (chosenMetadata != null) {
		///  resolver.ChooseMetadata(chosenMetadata);
		/// } else {
		///  resolver.ChooseMetadata(originalData);
		/// }
		/// </code>
		/// </example>
		/// </summary>
		void ChooseMetadata(ISavedGameMetadata chosenMetadata);
	}
}
