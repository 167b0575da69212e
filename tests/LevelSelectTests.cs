// The level select and its options menu, played from the example's input: the map from progress and the
// connections' gates, the completion and new pack animations, picking a level, panning and zooming, and each
// action of the options menu.
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Tests {
    public class LevelSelectTests {
        /// <summary>
        /// Returns the line of the player's dump that starts with "map:"; First throws if the dump
        /// has none, which fails the test.
        /// </summary>
        static string Map (Play play) { return play.player.Show().Split('\n').First(l => l.StartsWith("map:")); }

        /// <summary>
        /// Waits 1.5 seconds after each click so that a menu's open or close transition is over
        /// before the next name is looked up.
        /// </summary>
        static void Click (Play play, params string[] names) {
            foreach(string name in names) {
                play.player.Click(name);
                play.player.Wait(1.5f);
            }
        }

        /// <summary>
        /// Reads the first profile's saved progress from the data folder, so the assertions check
        /// what was written rather than what is in memory.
        /// </summary>
        static string Progress (Play play) { return File.ReadAllText(Path.Combine(play.data, "profile_1", "progress")); }

        /// <summary>
        /// Three progress states are traced. With 0 done, 1-2 and 1-3 unlock but pack two stays
        /// hidden. With 0 and 2 plus secondary 1, 2-1 and 2-2 open and Vela shows. With 0, 1 and 3
        /// done, 2-2 and 2-3 stay locked although 2-1 is complete.
        /// </summary>
        [Fact]
        public void IconsAndPacksFollowProgressThroughTheAndOrAndSecondaryGates () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            Assert.EndsWith("level-1-1 completed (yellow star), level-1-2 unlocked, level-1-3 unlocked", Map(play));
            Assert.DoesNotContain("Vela", play.player.Show());

            play = Play.AtLevelSelect(s => { s.completedLevels.Add(0); s.completedLevels.Add(2); s.completedSecondaryLevels.Add(1); });
            Assert.EndsWith("level-1-3 completed (yellow star), level-2-1 unlocked, level-2-2 unlocked, level-2-3 locked", Map(play));
            Assert.Contains("Vela", play.player.Show());

            play = Play.AtLevelSelect(s => s.completedLevels.AddRange(new[] { 0, 1, 3 }));
            Assert.EndsWith("level-2-1 completed (yellow star), level-2-2 locked, level-2-3 locked", Map(play));
            play.NoErrors();
        }

        /// <summary>
        /// Finishing level-1-2 with 1-1 done returns to the map. There the badge and the line to
        /// level-2-1 start below full scale while the new pack's icons stay hidden. After three
        /// seconds everything is at full size, the line is solid and the unlock sound has played.
        /// </summary>
        [Fact]
        public void ACompletionShowsItsBadgeLineAndUnlocksAndANewPackAppearsWithItsSound () {
            Play play = new Play(level: 1, progress: s => s.completedLevels.Add(0)).IntoLevel();
            play.player.Drag(Play.Tiles("1,1 2,1 3,1 4,1 5,1 6,1 7,1 8,1"));
            play.player.Tap("Play");
            play.Arrive("Level Select");
            LevelSelect levelSelect = Play.Find<LevelSelect>();
            LevelIcon completed = levelSelect.GetIcon(1), reached = levelSelect.GetIcon(3);
            LevelConnectionLine line = levelSelect.GetComponentsInChildren<LevelConnectionLine>().Single(l => l.from == completed && l.to == reached);
            Assert.True(completed.completed.transform.localScale.x < 1f && line.transform.localScale.x < 1f);
            Assert.True(levelSelect.showingPackUnlockAnimation);
            Assert.False(reached.gameObject.activeSelf || levelSelect.GetIcon(4).gameObject.activeSelf);

            play.player.Wait(3f);
            Assert.Equal(Vector3.one, completed.completed.transform.localScale);
            Assert.Equal(Vector3.one, line.transform.localScale);
            Assert.False(line.Dashed);
            Assert.False(levelSelect.showingPackUnlockAnimation);
            Assert.Equal("levelselect_unlocked_new_pack", levelSelect.GetComponent<AudioSource>().lastOneShot.name);
            Assert.Contains("Vela", play.player.Show());
            Assert.Contains("level-1-2 completed (white star), level-1-3 unlocked, level-2-1 unlocked, level-2-2 locked", Map(play));
            play.NoErrors();
        }

        /// <summary>
        /// With 0 and 1 done, level-2-2 is locked, so clicking it leaves the scene as it is and
        /// starts no transition. Clicking level-1-3 opens it and records index 2 as last played.
        /// </summary>
        [Fact]
        public void AnUnlockedIconOpensItsLevelAndALockedOneDoesNothing () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.AddRange(new[] { 0, 1 }));
            play.player.Click("level-2-2");
            play.player.Wait(1f);
            Assert.Equal("Level Select", Play.Find<FatController>().Scene);
            Assert.False(Play.Find<FatController>().Transitioning);

            play.player.Click("level-1-3");
            play.Arrive("level-1-3");
            Assert.Contains("scene: level-1-3", play.player.Show());
            Assert.Equal(2, Play.Find<Progress>().LastPlayed);
            play.NoErrors();
        }

        /// <summary>
        /// A pan of (100, 50) must move the content by more than half of each component.
        /// </summary>
        [Fact]
        public void TheMapPansAndZoomsAndItsZoomIsSavedAndRestored () {
            Play play = Play.AtLevelSelect(s => { s.completedLevels.Add(0); s.unlockAllLevels = true; });
            ScrollRectWithZoom map = Play.Find<ScrollRectWithZoom>();
            Vector2 at = map.content.anchoredPosition;
            play.player.Pan(new Vector2(100f, 50f));
            Assert.True(map.content.anchoredPosition.x > at.x + 50f && map.content.anchoredPosition.y > at.y + 25f);
            Assert.Equal("Level Select", Play.Find<FatController>().Scene);

            float scale = map.scale;
            // The wheel acts for one frame only, at the middle of the 1280 by 720 screen, and is
            // cleared before the zoom settles.
            play.player.Pointer(new Vector2(640f, 360f));
            Input.mouseScrollDelta = new Vector2(0f, 1f);
            play.player.Frame();
            Input.mouseScrollDelta = Vector2.zero;
            play.player.Wait(1f);
            Assert.True(map.scale > scale, "the wheel zooms in");
            scale = map.scale;
            // A pinch from 400 to 350 apart zooms out without reaching the minimum, and the new
            // scale is saved exactly in the progress file.
            play.player.Pinch(400f, 350f);
            play.player.Wait(1f);
            Assert.True(map.scale < scale && map.scale > map.minimumScale, "a pinch zooms out");
            Assert.Equal(map.scale, JsonUtility.FromJson<GameState>(Progress(play)).levelSelectScale);

            scale = map.scale;
            // The restart goes through the title screen, where Space counts as any key, and the
            // map must come back at the saved scale.
            play = play.Restart();
            play.player.Tap("Space");
            play.Arrive("Level Select");
            Assert.Equal(scale, Play.Find<ScrollRectWithZoom>().scale);
            play.NoErrors();
        }

        [Fact]
        public void TheOptionsMenuAndItsSubmenusOpenAndClose () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            LevelSelectButtons ui = Play.Find<LevelSelectButtons>();
            Click(play, "Menu");
            // While the menu is open it takes input at full alpha and the map's group fades to 0;
            // closing it brings the map back to 1.
            Assert.True(ui.menu.interactable && ui.menu.alpha == 1f && Play.Find<LevelSelect>().group.alpha == 0f);
            Click(play, "Close Menu");
            Assert.False(ui.menu.gameObject.activeSelf);
            Assert.Equal(1f, Play.Find<LevelSelect>().group.alpha);

            // Cancel with the menu closed opens it, and inside a submenu it steps back to the
            // headers; clicking a submenu's header again also closes it.
            play.player.Tap("Cancel");
            play.player.Wait(1f);
            Assert.True(ui.menu.interactable);
            const string headers = "Close Menu, Settings, Progress, Save and Quit, About";
            Assert.Contains(headers, play.player.Show());
            foreach(string[] submenu in new[] { new[] { "Settings", "Fullscreen" }, new[] { "Progress", "Clear Progress" }, new[] { "About", "More Games" } }) {
                Click(play, submenu[0]);
                Assert.Contains("Close Menu, " + submenu[0] + ", " + submenu[1], play.player.Show());
                Click(play, submenu[0]);
                Assert.Contains(headers, play.player.Show());
            }
            // Clear Progress asks first, and No returns to the Progress submenu without clearing
            // anything.
            Click(play, "Progress", "Clear Progress");
            Assert.Contains("Close Menu, Clear Progress, Yes, No", play.player.Show());
            Click(play, "No");
            Assert.Contains("Close Menu, Progress, Clear Progress", play.player.Show());
            play.player.Tap("Cancel");
            play.player.Wait(1.5f);
            Assert.Contains(headers, play.player.Show());
            Click(play, "Options Menu");
            Assert.False(ui.menu.gameObject.activeSelf);
            play.NoErrors();
        }

        /// <summary>
        /// Each slider sets its mixer parameter in decibels at once, and the config file is written
        /// within a second. The trailing comma makes 0.5 match only that value and not a longer
        /// number such as 0.55.
        /// </summary>
        [Fact]
        public void VolumeSlidersSetTheMixerAndWriteTheConfig () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            Click(play, "Menu", "Settings");
            play.player.SetSlider("Music Volume", 0.5f);
            play.player.SetSlider("Sounds Volume", 0.25f);
            Config config = Play.Find<Config>();
            config.audioMixer.GetFloat("musicVolume", out float music);
            config.audioMixer.GetFloat("soundsVolume", out float sounds);
            Assert.Equal(config.sounds.PercentageToDecibels(0.5f), music);
            Assert.Equal(config.sounds.PercentageToDecibels(0.25f), sounds);
            play.player.Wait(1f);
            string saved = File.ReadAllText(Path.Combine(play.data, "config"));
            Assert.Contains("\"musicVolume\":0.5,", saved);
            Assert.Contains("\"soundsVolume\":0.25,", saved);
        }

        /// <summary>
        /// On a desktop, Fullscreen is offered, and going full screen writes the 1280 by 720 window
        /// to the config. Going back to a window restores that width. On Android, Allow Portrait
        /// takes its place; it starts on and writes allowPortrait false when cleared.
        /// </summary>
        [Fact]
        public void FullscreenTogglesOnADesktopAndPortraitOnAPhone () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            Click(play, "Menu", "Settings");
            Assert.DoesNotContain("Allow Portrait", play.player.Show());
            play.player.SetToggle("Fullscreen", true);
            Assert.True(Screen.fullScreen);
            Assert.Contains("\"windowWidth\":1280,\"windowHeight\":720", File.ReadAllText(Path.Combine(play.data, "config")));
            play.player.SetToggle("Fullscreen", false);
            Assert.False(Screen.fullScreen);
            Assert.Equal(1280, Screen.width);

            play = Play.AtLevelSelect(s => s.completedLevels.Add(0), s => s.platform = RuntimePlatform.Android);
            Click(play, "Menu", "Settings");
            Assert.DoesNotContain("Fullscreen", play.player.Show());
            Assert.True(Play.Find<OptionsMenu>().allowPortrait.isOn && Screen.autorotateToPortrait);
            play.player.SetToggle("Allow Portrait", false);
            Assert.False(Screen.autorotateToPortrait);
            Assert.Contains("\"allowPortrait\":false", File.ReadAllText(Path.Combine(play.data, "config")));
            play.NoErrors();
        }

        /// <summary>
        /// Unlocking all levels closes the menu and opens every icon. Clear Progress then lands on
        /// the title screen with a fresh profile whose state lists the old id as ignored, so a
        /// state with that id is refused on merge.
        /// </summary>
        [Fact]
        public void UnlockAllLevelsThenClearProgressBackToAFreshProfile () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            Click(play, "Menu", "Progress");
            play.player.SetToggle("Unlock All Levels", true);
            play.player.Wait(1.5f);
            Assert.False(Play.Find<LevelSelectButtons>().menu.gameObject.activeSelf);
            Assert.EndsWith("level-1-1 completed (yellow star), level-1-2 unlocked, level-1-3 unlocked, level-2-1 unlocked, level-2-2 unlocked, level-2-3 unlocked", Map(play));
            Assert.Contains("\"unlockAllLevels\":true", Progress(play));

            long old = Play.Find<Progress>().State.id;
            Click(play, "Menu", "Progress", "Clear Progress", "Yes");
            play.Arrive(null);
            Assert.Contains("Press any key", play.player.Show());
            Assert.True(Play.Find<Profiles>().Current.fresh);
            GameState state = JsonUtility.FromJson<GameState>(Progress(play));
            Assert.Empty(state.completedLevels);
            Assert.False(state.unlockAllLevels);
            Assert.Contains(old, state.ignored);
            Assert.Equal(GameState.MergeResult.Ignore, state.MergeIn(new GameState { id = old }));
            play.NoErrors();
        }

        /// <summary>
        /// The demo build's menu shows these buttons directly with no submenus, and its Clear
        /// Progress reaches the title screen without a Yes.
        /// </summary>
        [Fact]
        public void TheDemoBuildsMenuUnlocksAllLevelsAndClearsProgress () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0), s => s.demo = true);
            Click(play, "Menu");
            Assert.Contains("buttons: Close Menu, Unlock All Levels, Clear Progress", play.player.Show());
            Click(play, "Unlock All Levels");
            Assert.EndsWith("level-2-2 unlocked, level-2-3 unlocked", Map(play));
            Click(play, "Menu", "Clear Progress");
            play.Arrive(null);
            Assert.Empty(JsonUtility.FromJson<GameState>(Progress(play)).completedLevels);
            play.NoErrors();
        }

        /// <summary>
        /// With one level completed, slot A reads 1/6. Empty slot B reads nothing, and choosing it
        /// starts profile_2 at the first level.
        /// </summary>
        [Fact]
        public void SwitchProfileShowsTheSlotsWithTheirDescriptions () {
            Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0));
            Click(play, "Menu", "Progress", "Switch Profile");
            play.Arrive(null);
            Assert.Equal("1/6", Player.Find("Slot A Description").GetComponent<Text>().text);
            Assert.Equal("", Player.Find("Slot B Description").GetComponent<Text>().text);
            play.player.Click("Slot B");
            play.Arrive("level-1-1");
            Assert.Equal("profile_2", Play.Find<Profiles>().Current.id);
            play.NoErrors();
        }

        /// <summary>
        /// Everything printed across both plays is captured: the Steam achievements overlay on PC,
        /// then each external page opened by url and logged with [open url]. Save and Quit sets the
        /// player's Quit flag.
        /// </summary>
        [Fact]
        public void AchievementsOverlayLinksAndSaveAndQuit () {
            string printed = Play.Output(() => {
                Play play = Play.AtLevelSelect(s => s.completedLevels.Add(0), s => s.steam = true);
                Click(play, "Menu", "Achievements", "About", "More Games");
                Click(play, "About", "Save and Quit");
                Assert.True(play.player.Quit);

                play = Play.AtLevelSelect(s => s.completedLevels.Add(0), s => s.platform = RuntimePlatform.Android);
                Click(play, "Menu", "About", "Rate the Game");
                play.NoErrors();
            });
            Assert.Contains("[steam] ActivateGameOverlay Achievements", printed);
            Assert.Contains("[open url] http://www.games-publisher.example/games/more/?platform=pc&from=cosmic", printed);
            Assert.Contains("[open url] market://details?id=com.example.trains", printed);
        }
    }
}
