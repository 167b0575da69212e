// Cloud save on Android: each profile's progress merged with its saved game in the cloud folder, carried from
// one data folder to another.
using System;
using Example;
using UnityEngine;
using Xunit;

namespace Tests {
    public class CloudSaveTests {
        /// <summary>
        /// Two Plays given the same folder share one cloud while each keeps its own data folder, so
        /// progress can pass between them only through the cloud.
        /// </summary>
        static Action<Settings> Cloud (string folder) { return s => { s.platform = RuntimePlatform.Android; s.cloud = folder; }; }

        [Fact]
        public void ALevelCompletedWithOneDataFolderShowsCompletedWithAFreshOne () {
            string cloud = Play.NewFolder("cloud");
            Play a = new Play(configure: Cloud(cloud)).IntoLevel();
            a.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            a.player.Tap("Play");
            a.Arrive("Level Select");

            Play b = new Play(configure: Cloud(cloud)).IntoLevel();
            b.player.Click("Level Select");
            b.Arrive("Level Select");
            Assert.Contains("level-1-1 completed", b.player.Show());
            b.NoErrors();
        }

        /// <summary>
        /// a starts with level 0 completed and b, starting fresh, picks it up. After a clears its
        /// progress, neither b nor a on restart may bring level 0 back.
        /// </summary>
        [Fact]
        public void AClearedProfileDoesNotComeBackFromTheCloud () {
            string cloud = Play.NewFolder("cloud");
            Play a = new Play(configure: Cloud(cloud), level: 0, progress: s => s.completedLevels.Add(0)).IntoLevel();
            Play b = new Play(configure: Cloud(cloud)).IntoLevel();
            // b has its own empty data folder, so level 0 can only have come through the shared
            // cloud folder.
            Assert.True(Play.Find<Progress>().IsCompleted(0));

            a.Restart().IntoLevel();
            Play.Find<Progress>().Clear();
            b.Restart().IntoLevel();
            Assert.False(Play.Find<Progress>().IsCompleted(0));
            a.Restart().IntoLevel();
            Assert.False(Play.Find<Progress>().IsCompleted(0));
            a.NoErrors();
        }
    }
}
