// Profiles, Progress and Config are written to the data folder through FilePersistence and JsonUtility, and
// read back on the next start.
using System.IO;
using Example;
using UnityEngine;
using Xunit;

namespace Tests {
    public class PersistenceTests {
        [Fact]
        public void ProgressAndProfilesAreWrittenAndReadBack () {
            // Completion, a shown secret and a second profile are saved explicitly, so the restart
            // below can only see them through the files in the data folder.
            Play play = new Play().IntoLevel();
            Progress progress = Play.Find<Progress>();
            progress.Complete(0, "abc");
            progress.ShowedSecret(2);
            progress.Save();
            Profiles profiles = Play.Find<Profiles>();
            profiles.Open("profile_2");
            profiles.Save();

            Play again = play.Restart();
            profiles = Play.Find<Profiles>();
            Assert.Equal(2, profiles.Count);
            Assert.Equal("1/6", profiles.Preview("profile_1").description);
            // After the restart, profile_1's description reads 1/6 on the title, and picking Slot
            // A loads its progress, including last played level 0.
            Assert.Contains("1/6", again.player.Show());
            again.player.Click("Slot A");
            progress = Play.Find<Progress>();
            Assert.True(progress.IsCompleted(0));
            Assert.True(progress.HasShownSecret(2));
            Assert.Equal(0, progress.LastPlayed);
        }

        [Fact]
        public void AnUnreadableFileCountsAsNone () {
            string data = Play.NewFolder();
            Directory.CreateDirectory(data);
            // Text that is not JSON in the profiles file is treated as no profiles at all, and a
            // new game still starts in level-1-1.
            File.WriteAllText(Path.Combine(data, "profiles"), "{ not json");
            Play play = new Play(data);
            Assert.Equal(0, Play.Find<Profiles>().Count);
            play.IntoLevel();
            Assert.Equal("level-1-1", Play.Find<FatController>().Scene);
        }
    }
}
