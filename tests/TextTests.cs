// Localised texts: the language is chosen from the config, then the system language, then the default, and a
// text missing from the chosen language falls back to the default one.
using System.IO;
using UnityEngine;
using Xunit;

namespace Tests {
    public class TextTests {
        static string Title (Play play) { return play.player.Show().Split('\n')[1]; }

        [Fact]
        public void TheSystemLanguageIsShownWithTheDefaultWhereATextIsMissing () {
            Play play = new Play(configure: s => s.language = SystemLanguage.French);
            Assert.StartsWith("texts: Trains | Appuyez sur une touche", Title(play));
        }

        [Fact]
        public void TheConfiguredLanguageComesFirstAndAnUnsupportedOneFallsBack () {
            string data = Play.NewFolder();
            Directory.CreateDirectory(data);
            File.WriteAllText(Path.Combine(data, "config"), "{\"language\":\"French\"}");
            Assert.StartsWith("texts: Trains | Appuyez sur une touche", Title(new Play(data, s => s.language = SystemLanguage.English)));

            File.WriteAllText(Path.Combine(data, "config"), "{\"language\":\"German\"}");
            Assert.StartsWith("texts: Trains | Press any key", Title(new Play(data, s => s.language = SystemLanguage.German)));
        }
    }
}
