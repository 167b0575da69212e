// The start: the main scene loads, the title shows with the menu music, and a first launch plays the first level.
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests {
    /// <summary>
    /// A new Play without IntoLevel stays on the title screen. The test then enters the first level
    /// and checks the saved profile files.
    /// </summary>
    public class StartTests {
        [Fact]
        public void FirstLaunchShowsTheTitleThenAKeyPlaysTheFirstLevel () {
            Play play = new Play();
            Assert.Contains("Press any key", play.player.Show());
            Music music = Play.Find<Music>();
            Assert.True(music.menu.audio.isPlaying && music.menu.audio.loop);
            Assert.Equal("music_menu", music.menu.audio.clip.name);

            play.IntoLevel();

            Assert.Equal("level-1-1", Play.Find<FatController>().Scene);
            Level level = play.Level;
            Door entry = level.GetPieces<Door>().Find(d => d.Type == DoorType.InnerEntry);
            Assert.True(entry.IsOpen());
            // The locomotive waits one tile behind the inner entry door, against the door's
            // direction.
            Assert.Equal(entry.position - entry.direction, level.GetPiece<Locomotive>().position);
            string screen = play.player.Show();
            Assert.Contains("scene: level-1-1", screen);
            Assert.Contains("Level Select", screen);
            Assert.Contains("~DCLd╴...╶D─D\n", screen);
            // The progress file under profile_1 records lastPlayed as 0, and the profiles list
            // holds profile_1.
            Assert.Contains("\"lastPlayed\":0", File.ReadAllText(Path.Combine(play.data, "profile_1", "progress")));
            Assert.Contains("\"id\":\"profile_1\"", File.ReadAllText(Path.Combine(play.data, "profiles")));
            play.NoErrors();
        }
    }
}
