// The tools in scenes, from the example's settings and input: the version label, the demo kiosk's auto-reset,
// the trailer camera controls, DOTween's sample scenes, the mobile-only helpers and the macOS full screen one.
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Tests {
    public class ToolTests {
        /// <summary>
        /// Looked up again on every access, so it always returns whichever FatController is
        /// current.
        /// </summary>
        static FatController Controller { get { return Play.Find<FatController>(); } }

        [Fact]
        public void TheTitleShowsTheVersion () {
            Play play = new Play();
            Assert.Contains("| v" + Application.version, play.player.Show());
        }

        [Fact]
        public void AnIdleDemoCountsDownThenClearsProgressAndShowsTheTitle () {
            Play play = new Play(configure: s => s.demo = true);
            // Clicking the background leaves the title. The wait then lets the transition into a
            // scene finish.
            play.player.Click("Background");
            play.WaitUntil(() => Controller.Scene != null && !Controller.Transitioning);
            AutoReset reset = Play.Find<AutoReset>();
            // No countdown after 50 s idle. It appears within the next 10 s and returns to the
            // title within 7 s more, leaving a fresh profile and LastPlayed at -1.
            play.player.Wait(50f);
            Assert.False(reset.text.gameObject.activeInHierarchy);
            play.WaitUntil(() => reset.text.gameObject.activeInHierarchy, 10f);
            Assert.Contains("Returning to the title screen in 5", play.player.Show());
            play.WaitUntil(() => Controller.Scene == null && !Controller.Transitioning, 7f);
            Assert.Contains("Press any key", play.player.Show());
            Assert.True(Play.Find<Profiles>().Current.fresh);
            Assert.Equal(-1, Play.Find<Progress>().LastPlayed);
            play.NoErrors();
        }

        [Fact]
        public void TrailerControlsPanZoomToggleReplayTheIntroAndKeepTheirSettings () {
            Play play = new Play(configure: s => s.trailer = true).IntoLevel();
            AutoSizeCamera camera = Play.Find<AutoSizeCamera>();
            Assert.True(camera.manual);
            Vector2 offset = camera.Offset;
            float scale = camera.Scale;
            // Each axis is held at 1 for 0.5 s, then released for 1 s. Panning must lower the
            // offset's x by more than 100, and zooming must bring the scale below 90% of its
            // start.
            foreach(string axis in new[] { "X axis", "Zoom" }) {
                Input.SetAxis(axis, 1f);
                play.player.Wait(0.5f);
                Input.SetAxis(axis, 0f);
                play.player.Wait(1f);
            }
            Assert.True(camera.Offset.x < offset.x - 100f, "the stick pans");
            Assert.True(camera.Scale < scale * 0.9f, "the trigger zooms");
            Vector2 customOffset = camera.Offset;
            float customScale = camera.Scale;

            // The first press goes to the default view: zero offset and OptimalScale. The second
            // press returns to the custom view, with the scale compared to three decimal places.
            play.player.Tap("JoystickButton0");
            play.player.Wait(1f);
            Assert.Equal(Vector2.zero, camera.Offset);
            Assert.Equal(camera.OptimalScale, camera.Scale);
            play.player.Tap("JoystickButton0");
            play.player.Wait(1f);
            Assert.Equal(customOffset, camera.Offset);
            Assert.Equal(customScale, camera.Scale, 3);

            play.player.Tap("JoystickButton2");
            Assert.False(Play.Find<Simulator>().Ready, "the intro plays again");

            // The slider, dropdown and field are changed here, and the restarted game's controls
            // must read the same values back.
            play.player.Tap("JoystickButton3");
            play.player.SetSlider("Pan Speed", 0.9f);
            play.player.Choose("Transition Ease", 2);
            play.player.Type("Transition Time", "1.5");
            play.player.Wait(1f);
            play.NoErrors();
            play.Restart();
            TrailerCameraControls controls = Play.Find<TrailerCameraControls>();
            Assert.Equal(0.9f, controls.analogueStickPanSpeed.value, 3);
            Assert.Equal(2, controls.toggleTransitionEase.value);
            Assert.Equal("1.5", controls.toggleTransitionTime.text);
        }

        // Every position, angle and scale that a target takes over the seconds.
        static Transform Watch (Play play, string name, float seconds, Action<Transform> each) {
            Transform target = Player.Find(name).transform;
            for(float t = 0f; t < seconds; t += Player.FrameTime) {
                play.player.Frame();
                each(target);
            }
            return target;
        }

        [Fact]
        public void TheDOTweenSamplesMoveTheirTargets () {
            Play play = new Play(configure: s => s.scene = "Basics");
            Vector3 start = new Vector3(-1f, 0f, 0f), farthest = start;
            // Keeps the position farthest from the start at -1,0,0. The expected farthest point is
            // -3,2,0.
            Transform cubeA = Watch(play, "Cube A", 1.5f, t => farthest = Vector3.Distance(t.position, start) > Vector3.Distance(farthest, start) ? t.position : farthest);
            Assert.True(Vector3.Distance(farthest, start + new Vector3(-2f, 2f, 0f)) < 0.01f, "Cube A went to " + farthest);
            // Cube B must stay exactly 3 units to the right of Cube A's final position.
            Assert.True(Vector3.Distance(Player.Find("Cube B").transform.position - new Vector3(3f, 0f, 0f), cubeA.position) < 0.001f, "Cube B moves alike");

            play = new Play(configure: s => s.scene = "Sequences");
            float highest = 0f, turned = 0f, flattest = 1f, right = -2f;
            // Keeps the greatest height, y angle and x, and the least y scale, over 8 s.
            // eulerAngles.y stays in the 0 to 360 range, so the maximum is the widest turn
            // reached.
            Transform cube = Watch(play, "Cube", 8f, t => {
                highest = Mathf.Max(highest, t.position.y);
                turned = Mathf.Max(turned, t.eulerAngles.y);
                flattest = Mathf.Min(flattest, t.localScale.y);
                right = Mathf.Max(right, t.position.x);
            });
            Assert.Equal("2.00 135.0 0.20 2.00", highest.ToString("0.00") + " " + turned.ToString("0.0") + " " + flattest.ToString("0.00") + " " + right.ToString("0.00"));
            Assert.Equal("(-2.00, 0.00, 0.00) (1.00, 1.00, 1.00)", cube.position + " " + cube.localScale);
            play.NoErrors();
        }

        // Two profiles, so that the title offers the slots.
        static string TwoProfiles () {
            string data = Play.NewFolder();
            Directory.CreateDirectory(data);
            Profiles.ProfilesState profiles = new Profiles.ProfilesState();
            profiles.profiles.Add(new Profiles.Profile("profile_1", "1/6", DateTime.UtcNow) { fresh = false });
            profiles.profiles.Add(new Profiles.Profile("profile_2", "2/6", DateTime.UtcNow) { fresh = false });
            File.WriteAllText(Path.Combine(data, "profiles"), JsonUtility.ToJson(profiles));
            return data;
        }

        [Fact]
        public void TheActiveTileIndicatorKeepsItsPhysicalSizeWhenTheBoardIsZoomedOut () {
            Play play = new Play().IntoLevel();
            Transform indicator = play.Level.GetComponent<Build>().activeTileIndicator.transform;
            play.player.Pointer(play.player.TileOnScreen(new Vector2i(1, 1)));
            play.player.Frame();
            Assert.Equal(1f, indicator.localScale.x);
            // Holding PageDown for 2 s zooms the board out, and the indicator is then scaled above
            // 1.1 to keep its size on screen.
            play.player.Press("PageDown", true);
            play.player.Wait(2f);
            play.player.Press("PageDown", false);
            play.player.Pointer(play.player.TileOnScreen(new Vector2i(1, 1)));
            play.player.Frame();
            Assert.True(indicator.localScale.x > 1.1f, "scaled to " + indicator.localScale.x);
        }

        [Fact]
        public void OnMacOSGoingFullscreenTakesTheFullResolution () {
            // After going full screen, Linux keeps 1280x720 while macOS takes 1920x1080.
            foreach(RuntimePlatform platform in new[] { RuntimePlatform.LinuxPlayer, RuntimePlatform.OSXPlayer }) {
                Play play = new Play(configure: s => s.platform = platform);
                Screen.fullScreen = true;
                play.player.Wait(0.1f);
                Assert.Contains(platform == RuntimePlatform.OSXPlayer ? "screen: 1920x1080 fullscreen" : "screen: 1280x720 fullscreen", play.player.Show());
            }
        }

        [Fact]
        public void MobileHelpersWorkOnAndroidAndStayOutOfTheWayOnTheDesktop () {
            // The screen dpi is raised to 192 for both platforms and restored to 96 in the finally
            // block, so later tests do not see it.
            Screen.dpi = 192f;
            try {
                foreach(RuntimePlatform platform in new[] { RuntimePlatform.LinuxPlayer, RuntimePlatform.Android }) {
                    bool mobile = platform == RuntimePlatform.Android;
                    Play play = new Play(TwoProfiles(), s => s.platform = platform);
                    Assert.Equal(20, Play.Find<EventSystem>().pixelDragThreshold);
                    Assert.Equal(1.5f, Play.Find<CanvasDPIResolutionScaler>().GetComponent<Canvas>().scaleFactor);
                    Assert.Equal(!mobile, play.player.Show().Contains("Close"));

                    // A tap a little beside a slot, on the background between the slots: on a phone it reaches the slot.
                    RectTransform slot = (RectTransform) Player.Find("Slot A").transform;
                    // The click lands 6 px beyond the slot's right edge: half its width plus 6
                    // from its centre.
                    play.player.Click(Player.ScreenCentre(slot.gameObject) + new Vector2(slot.rect.width * 0.5f + 6f, 0f));
                    Assert.Equal(mobile ? SleepTimeout.NeverSleep : SleepTimeout.SystemSetting, Screen.sleepTimeout);
                    play.player.Wait(1f);
                    // Only on the phone does the near-miss tap reach the slot. That starts a scene
                    // and selects profile_1, and it keeps the screen awake until the 30 s wait
                    // ends.
                    Assert.Equal(mobile, Controller.Transitioning || Controller.Scene != null);
                    Assert.Equal(mobile ? "profile_1" : null, Play.Find<Profiles>().Current?.id);
                    play.player.Wait(30f);
                    Assert.Equal(SleepTimeout.SystemSetting, Screen.sleepTimeout);
                    play.NoErrors();
                }
            }
            finally {
                Screen.dpi = 96f;
            }
        }
    }
}
