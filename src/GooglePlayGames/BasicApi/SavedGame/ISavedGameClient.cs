using System;
using System.Collections.Generic;

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Client for performing operations on saved games.
	/// </summary>
	public interface ISavedGameClient
	{
		/// <summary>
		/// Opens a saved game for reading and writing.
		/// </summary>
		/// <param name="filename">The name by which this saved game will be
		/// referred. If another device has a saved game with the same
		/// name the automatic conflict resolution strategy will be
		/// applied (though not immediately).</param>
		/// <param name="source">The data source to open the saved game from.</param>
		/// <param name="resolutionStrategy">A conflict resolution strategy to be
		/// used in the case of a conflict. This conflict must be resolved
		/// automatically without user intervention.</param>
		/// <param name="callback">A callback which is invoked with the result of the
		/// Open call which if successful a is metadata describing the saved</param>
		void OpenWithAutomaticConflictResolution(string filename,
			DataSource source,
			ConflictResolutionStrategy resolutionStrategy,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

		/// <summary>
		/// Opens a saved game for reading and writing. If the device
		/// has different saved games (as determined by the underlying
		/// implementation) with the same filename as the filename
		/// argument then the conflictCallback is invoked. This callback
		/// should call the Resolve method on the supplied IConflictResolver
		/// to resolve the conflict between them.
		/// </summary>
		/// <param name="filename">The name by which this saved game will be
		/// referred. If another device has a saved game with the same
		/// name the manual conflict resolution callback will be
		/// called when manual conflict resolution is possible.</param>
		/// <param name="source">The data source to open the saved game from.</param>
		/// <param name="prefetchDataOnConflict">If true the current saved game
		/// data is retrieved and passed to the conflict callback.</param>
		/// <param name="conflictCallback">The callback for manual conflict
		/// resolution.</param>
		/// <param name="completedCallback">A callback which is invoked with the
		/// result of the Open call which if successful is metadata describing
		/// the saved game.</param> 
		void OpenWithManualConflictResolution(string filename,
			DataSource source,
			bool prefetchDataOnConflict,
			ConflictCallback conflictCallback,
			Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback);

		/// <summary>
		/// Reads the saved game data from a previously opened saved game.
		/// </summary>
		/// <param name="metadata">Metadata of a game previously opened with one of
		/// the Open methods.</param>
		/// <param name="completedCallback">A callback which is invoked with the
		/// result of the Read call which if successful is the</param> 
		void ReadBinaryData(ISavedGameMetadata metadata,
			Action<SavedGameRequestStatus, byte[]> completedCallback);

		/// <summary>
		/// Shows an system provided UI which can be used to select a single
		/// saved game. It includes options for creating a new saved game and
		/// deleting an existing one. A saved game may be selected to overwrite
		/// it or to access its metadata.
		/// </summary>
		/// <param name="uiTitle">A string containing the title to be displayed
		/// for the system UI.</param>
		/// <param name="maxDisplayedSavedGames">Maximum number of saved games
		/// to show on each page of the selection UI.</param>
		/// <param name="showCreateSaveUI">Whether or not the selection UI should
		/// have the option to create a new saved game.</param>
		/// <param name="showDeleteSaveUI">Whether or not the selection UI should
		/// show the option to delete saved games.</param>
		/// <param name="callback">A callback which is invoked after the player
		/// uses the selection UI. Nonzero statuses indicate an error, otherwise
		/// the metadata describing the selected saved game is provided.</param>
		void ShowSelectSavedGameUI(string uiTitle,
			uint maxDisplayedSavedGames,
			bool showCreateSaveUI,
			bool showDeleteSaveUI,
			Action<SelectUIStatus, ISavedGameMetadata> callback);

		/// <summary>
		/// Commits the provided metadata update, optionally with data to commit
		/// for the currently opened saved game.
		/// </summary>
		/// <param name="metadata">Metadata for a game previously opened with
		/// one of the Open methods.</param>
		/// <param name="updateForMetadata"> </param>
		/// <param name="updatedBinaryData">New contents for the saved game, if any.</param>
		/// <param name="callback">A callback which is invoked</param> 
		void CommitUpdate(ISavedGameMetadata metadata,
			SavedGameMetadataUpdate updateForMetadata,
			byte[] updatedBinaryData,
			Action<SavedGameRequestStatus, ISavedGameMetadata> callback);

		/// <summary>
		/// Fetches a list of all the saved games for the current player, including saved games which were created on other devices.
		/// </summary>
		/// <param name="source">The data source to query for saved game information.</param>
		/// <param name="callback">A callback which is invoked with the result containing
		/// descriptions and metadata about any saved games which were fetched.</param>
		void FetchAllSavedGames(DataSource source,
			Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback);

		/// <summary>
		/// Allows to delete the saved game with the provided metadata.
		/// </summary>
		/// <param name="metadata"> Metadata of a game previously opened with one of
		/// the Open methods.</param>
		void Delete(ISavedGameMetadata metadata);
	}
}
