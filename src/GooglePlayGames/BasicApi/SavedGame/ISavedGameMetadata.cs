using System;

namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Interface for saved game metadata.
	/// </summary>
	public interface ISavedGameMetadata
	{
		/// <summary>Gets whether or not it is currently opened.</summary>
		/// <value><c>true</c> if this instance is open; otherwise, <c>false</c>.</value>
		bool IsOpen { get; }

		/// <summary>Gets the filename.</summary>
		/// <value>The filename.</value>
		string Filename { get; }

		/// <summary>Gets the human readable description.</summary>
		/// <value>The description.</value>
		string Description { get; }

		/// <summary>Gets the URL for the associated cover image, if there is one.</summary>
		/// <value>The cover image URL.</value>
		string CoverImageURL { get; }

		/// <summary>Gets the total time played for this game.</summary>
		/// <value>The total time played.</value>
		TimeSpan TotalTimePlayed { get; }

		/// <summary>Gets the last modified timestamp.</summary>
		/// <value>The last modified timestamp.</value>
		DateTime LastModifiedTimestamp { get; }
	}
}
