// Stand-in for the Google Play Games plug-in's platform and its saved-game client. No sign-in service stands
// behind it: signing in succeeds where a cloud folder is set (set by the example), and each saved game is a
// file of that name in the folder. Callbacks are called at once.
using System;
using System.Collections.Generic;
using System.IO;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames {
    public class PlayGamesPlatform : ISocialPlatform, ILocalUser {
        static string folder;
        bool signedIn;

        // The cloud folder; setting it, as a new start does, signs the user out.
        public static string cloudFolder {
            get { return folder; }
            set {
                folder = value;
                Instance.signedIn = false;
            }
        }

        public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

        public static PlayGamesPlatform Activate () {
            Social.Active = Instance;
            return Instance;
        }

        public ISavedGameClient SavedGame { get; } = new SavedGameClient();

        public ILocalUser localUser { get { return this; } }

        public bool authenticated { get { return signedIn; } }

        public void Authenticate (Action<bool> callback) {
            signedIn = !string.IsNullOrEmpty(cloudFolder);
            callback(signedIn);
        }

        /// <summary>
        /// Only writes a line to the console, where the plug-in opens its achievements screen.
        /// </summary>
        public void ShowAchievementsUI () { Console.WriteLine("[play games] achievements"); }
    }

    class SavedGameClient : ISavedGameClient {
        class Metadata : ISavedGameMetadata {
            public Metadata (string filename, bool open) {
                Filename = filename;
                IsOpen = open;
            }

            public bool IsOpen { get; }

            public string Filename { get; }

            public string Description { get { return ""; } }

            public string CoverImageURL { get { return null; } }

            public TimeSpan TotalTimePlayed { get { return TimeSpan.Zero; } }

            public DateTime LastModifiedTimestamp { get { return File.GetLastWriteTimeUtc(Path(Filename)); } }
        }

        static string Path (string filename) { return System.IO.Path.Combine(PlayGamesPlatform.cloudFolder, filename); }

        public void OpenWithAutomaticConflictResolution (string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
            if(!PlayGamesPlatform.Instance.authenticated) {
                callback(SavedGameRequestStatus.AuthenticationError, null);
                return;
            }
            callback(SavedGameRequestStatus.Success, new Metadata(filename, true));
        }

        public void ReadBinaryData (ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback) {
            string file = Path(metadata.Filename);
            completedCallback(SavedGameRequestStatus.Success, File.Exists(file) ? File.ReadAllBytes(file) : new byte[0]);
        }

        /// <summary>
        /// The metadata update is ignored here, so the description stays empty and the played time
        /// zero, unlike the plug-in, which applies the update to the saved game.
        /// </summary>
        public void CommitUpdate (ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
            Action<SavedGameRequestStatus, ISavedGameMetadata> callback) {
            Directory.CreateDirectory(PlayGamesPlatform.cloudFolder);
            File.WriteAllBytes(Path(metadata.Filename), updatedBinaryData);
            callback(SavedGameRequestStatus.Success, new Metadata(metadata.Filename, false));
        }

        // The rest of the interface, which the game doesn't call.
        public void OpenWithManualConflictResolution (string filename, DataSource source, bool prefetchDataOnConflict,
            ConflictCallback conflictCallback, Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback) { throw new NotSupportedException(); }

        public void ShowSelectSavedGameUI (string uiTitle, uint maxDisplayedSavedGames, bool showCreateSaveUI, bool showDeleteSaveUI,
            Action<SelectUIStatus, ISavedGameMetadata> callback) { throw new NotSupportedException(); }

        public void FetchAllSavedGames (DataSource source, Action<SavedGameRequestStatus, List<ISavedGameMetadata>> callback) { throw new NotSupportedException(); }

        public void Delete (ISavedGameMetadata metadata) { throw new NotSupportedException(); }
    }
}
