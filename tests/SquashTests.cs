// Squashing passengers by holding the pointer or, on a phone, a finger on them, the level buttons' tooltips,
// and the first level's swipe tutorial.
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    /// <summary>
    /// Every test loads the first level with a default Play, except one that sets the platform to
    /// Android, and drives the pointer through play.player.
    /// </summary>
    public class SquashTests {
        // level-1-1 ("Ursa 1"): entry at 0,1, exit at 6,1, a purple passenger at 2,2; the swipe tutorial shows there.
        static Vector2i Tile (int x, int y) { return new Vector2i(x, y); }

        /// <summary>
        /// Reads the level's own AudioSource, where the squash and unsquash clips are played.
        /// Returns null when nothing has played.
        /// </summary>
        static string Sound (Level level) { AudioClip clip = level.GetComponent<AudioSource>().lastOneShot; return clip == null ? null : clip.name; }

        [Fact]
        public void HoldingAPassengerSquashesItAndLettingGoSpringsItBackButDrawingTrackOverItDoesNot () {
            Play play = new Play().IntoLevel();
            Passenger passenger = play.Level.GetPieces<Passenger>().Single();
            // Holding on the passenger's tile for 0.2 s is enough to halve its height, to scale y
            // 0.5.
            play.player.Hold(play.player.TileOnScreen(Tile(2, 2)));
            play.player.Wait(0.2f);
            Assert.Equal(0.5f, passenger.transform.localScale.y);
            Assert.Contains("squashed: 2,2", play.player.Show());
            Assert.Equal("alien_squash_tall", Sound(play.Level));
            play.player.Release();
            play.player.Wait(0.5f);
            Assert.Equal(Vector3.one, passenger.transform.localScale);
            Assert.Equal("alien_unsquash_tall", Sound(play.Level));

            // The route runs through the passenger's tile 2,2. The hold starts on 1,1, not on the
            // passenger.
            Vector2i[] route = Play.Tiles("1,1 2,1 2,2 3,2 3,1 4,1");
            play.player.Hold(play.player.TileOnScreen(route[0]));
            for(int i = 1; i < route.Length; i++) {
                for(int f = 1; f <= 6; f++) {
                    // Moves the pointer in six steps between each pair of tiles. After every step
                    // the passenger must keep full scale, so dragging track over it never squashes
                    // it.
                    play.player.Pointer(Vector2.Lerp(play.player.TileOnScreen(route[i - 1]), play.player.TileOnScreen(route[i]), f / 6f));
                    Assert.Equal(Vector3.one, passenger.transform.localScale);
                }
            }
            play.player.Release();
            // The drag ends at 4,1 without reaching the exit, and the track there is still
            // Partial.
            Assert.Equal(TrackType.Partial, play.Level.GetPieceAt<Track>(Tile(4, 1)).type);
            play.NoErrors();
        }

        [Fact]
        public void OnAPhoneAFingerSquashesAPassengerAndDrawsTheTrackThatCompletesTheLevel () {
            Play play = new Play(configure: s => s.platform = RuntimePlatform.Android).IntoLevel();
            // On Android a held finger squashes like the pointer. After release, the same finger's
            // drag still draws the winning track.
            play.player.Hold(play.player.TileOnScreen(Tile(2, 2)));
            play.player.Wait(0.2f);
            Assert.Contains("squashed: 2,2", play.player.Show());
            play.player.Release();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1"));
            play.player.Click("Play");
            play.WaitUntil(() => Play.Find<Simulator>().Complete, 15f);
            Assert.DoesNotContain("squashed:", play.player.Show());
            play.NoErrors();
        }

        [Fact]
        public void AButtonsTooltipShowsWhileThePointerIsOverItAndFadesOut () {
            Play play = new Play().IntoLevel();
            CanvasGroup tooltip = Player.Find("Level Select").GetComponent<Tooltip>().group;
            Assert.Equal(0f, tooltip.alpha);
            // Hovering shows the tooltip at full alpha at once. Leaving it starts a fade: partway
            // after 0.1 s, fully transparent by 0.4 s.
            play.player.Pointer(Player.ScreenCentre(Player.Find("Level Select")));
            Assert.Equal(1f, tooltip.alpha);
            Assert.Contains("texts: Level Select |", play.player.Show());
            play.player.Pointer(play.player.TileOnScreen(Tile(3, 0)));
            play.player.Wait(0.1f);
            Assert.InRange(tooltip.alpha, 0.01f, 0.99f);
            play.player.Wait(0.3f);
            Assert.True(tooltip.alpha <= 0f);
            Assert.DoesNotContain("texts: Level Select", play.player.Show());
        }

        [Fact]
        public void TheSwipeTutorialsFingerMovesFromTheActiveTrackTowardTheExitAndHidesWhileAFingerIsDown () {
            Play play = new Play().IntoLevel();
            Image finger = Player.Find("Swipe Tutorial").GetComponent<SwipeTutorial>().fingerIndicator;
            Level level = play.Level;
            // Converts a tile to screen space through the level container and the main camera, and
            // measures how far the finger indicator is from it.
            System.Func<Vector2i, float> distance = tile => Vector2.Distance(finger.transform.position, Camera.main.WorldToScreenPoint(level.container.TransformPoint(tile.ToVector3())));
            play.WaitUntil(() => finger.gameObject.activeSelf && finger.crossFadeAlpha == 1f && distance(Tile(1, 1)) < 1f, 5f);
            Assert.Contains("finger: 1,1", play.player.Show());
            // The finger is only required to pass within 10 px of 3,1 while moving, but it must
            // end within 1 px of 5,1.
            play.WaitUntil(() => distance(Tile(3, 1)) < 10f, 2f);
            play.WaitUntil(() => distance(Tile(5, 1)) < 1f, 2f);

            // Track drawn to 3,1 moves the tutorial's starting point there. A finger held
            // elsewhere hides the indicator until release.
            play.player.Drag(Play.Tiles("1,1 2,1 3,1"));
            play.player.Hold(play.player.TileOnScreen(Tile(3, 0)));
            Assert.False(finger.gameObject.activeSelf);
            play.player.Release();
            play.WaitUntil(() => finger.gameObject.activeSelf && finger.crossFadeAlpha == 1f && distance(Tile(3, 1)) < 1f, 5f);
            play.WaitUntil(() => distance(Tile(5, 1)) < 1f, 3f);
            play.NoErrors();
        }
    }
}
