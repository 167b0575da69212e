// Builds the "Level Select" scene: its camera; the level map (LevelSelect, with an icon for each level, a line
// for each connection and each pack's name, laid out from assets/LevelSelect.json in a zoomable scroll rect);
// the level select's buttons; and the options menu with its settings, progress and about submenus.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    /// <summary>
    /// Builds the level select scene in code; the parent UI passes only scene-local values into the
    /// added components.
    /// </summary>
    static class LevelSelectScene {
        public const string Name = "Level Select";

        // A rect on the screen, given by its centre's offset from the screen's centre.
        static Rect Centred (Vector2 at, float width, float height) {
            // Offsets the screen's centre by at, then steps back half the size. On a 1280 by 720
            // screen, at (0, 0) with a 100 by 100 size gives a rect starting at (590, 310); at
            // (-100, 0) moves that to (490, 310).
            return Kit.Rect(Screen.width * 0.5f + at.x - width * 0.5f, Screen.height * 0.5f + at.y - height * 0.5f, width, height);
        }

        static T Graphic<T> (string name, Transform parent, Rect rect) where T : Graphic {
            T graphic = Kit.Ui(name, parent, rect).gameObject.Add<T>();
            // With raycastTarget off, the graphic is skipped by Unity's UI raycasts, so pointer
            // events pass through to the button or scroll rect beneath it.
            graphic.raycastTarget = false;
            return graphic;
        }

        /// <summary>
        /// The steps run in a fixed order. The map is built first, parentless, then moved under
        /// root. Buttons must run before the clear progress button, which is parented to
        /// ui.buttons. Buttons must also run before Options or DemoOptions, which both fill ui.menu
        /// and ui.menuButtons.
        /// </summary>
        public static void Build (Assets assets, bool demo) {
            GameObject camera = Kit.Node("Level Select Camera");
            // The MainCamera tag is what Unity's Camera.main looks up.
            camera.tag = "MainCamera";
            camera.Add<Camera>();
            camera.Add<AudioListener>();

            CanvasGroup map = Kit.Group("Map", null, Kit.FullScreen);
            ScrollRectWithZoom scrollRect = Map(assets, map.transform);
            RectTransform root = Kit.Ui("Level Select", null, Kit.FullScreen);
            // Reparenting puts the map under root before LevelSelect is added, so the map sits in
            // the same hierarchy as the level select's buttons.
            map.transform.SetParent(root);
            root.gameObject.Add<AudioSource>();
            LevelSelect levelSelect = root.gameObject.Add<LevelSelect>();
            levelSelect.sounds = assets.sounds;
            levelSelect.levels = assets.levels;
            levelSelect.centerOnPackPadding = new Vector2(20f, 20f);
            levelSelect.group = map;
            levelSelect.scrollRect = scrollRect;
            // The scroll rect's content is the container that Map filled with icons, lines and
            // pack names.
            levelSelect.container = scrollRect.content;
            levelSelect.ui = Buttons(root);
            // Sits beside the menu button. The menu button spans x 20 to 100 and this one spans x
            // 120 to 200, with the same 80 by 80 size and height.
            levelSelect.clearProgressButton = Kit.Button("Clear Progress Now", levelSelect.ui.buttons.transform, Kit.Rect(120f, Screen.height - 100f, 80f, 80f));
            // Only one options menu is built: the two-button demo menu or the full ring of
            // submenus.
            if(demo) {
                DemoOptions(levelSelect);
            }
            else {
                Options(assets, levelSelect);
            }
        }

        static ScrollRectWithZoom Map (Assets assets, Transform map) {
            ScrollRectWithZoom scrollRect = Kit.Control<ScrollRectWithZoom>("Map View", map, Kit.FullScreen);
            // Sets Unity's ScrollRect wheel sensitivity, a quarter of the default of 1.
            scrollRect.scrollSensitivity = 0.25f;
            scrollRect.viewport = Kit.Ui("Viewport", scrollRect.transform, Kit.FullScreen);
            // Anchors at 0 and 1 with a zero sizeDelta stretch the viewport to exactly its
            // parent's size, whatever rect it was created with.
            scrollRect.viewport.anchorMin = Vector2.zero;
            scrollRect.viewport.anchorMax = Vector2.one;
            scrollRect.viewport.sizeDelta = Vector2.zero;
            // The chained assignment sets the scroll rect's content and keeps a local handle for
            // the children added below.
            RectTransform container = scrollRect.content = Kit.Ui("Container", scrollRect.viewport, Kit.FullScreen);
            container.gameObject.Add<AutoSizeRectTransform>().padding = new Vector2(40f, 40f);

            // Reads the whole layout at once. The JSON must hold an "icons" array and a "packs"
            // array. Every key read below except "boss" is required, and a missing key or a wrong
            // type fails the build.
            JsonNode layout = JsonNode.Parse(File.ReadAllText(assets.Path("LevelSelect.json")));
            // One controller of each colour is shared by every icon rather than made per icon.
            RuntimeAnimatorController yellowStar = new RuntimeAnimatorController { name = "yellow star" };
            RuntimeAnimatorController whiteStar = new RuntimeAnimatorController { name = "white star" };
            Dictionary<int, LevelIcon> icons = new Dictionary<int, LevelIcon>();
            foreach(JsonNode node in layout["icons"].AsArray()) {
                LevelIcon icon = Icon(assets, container, (int) node["level"], new Vector2((float) node["x"], (float) node["y"]));
                // Enum.Parse is case-sensitive and throws if the string names no
                // LevelUnlockPrerequisiteLogicGate member.
                icon.prerequisites = Enum.Parse<LevelUnlockPrerequisiteLogicGate>((string) node["prerequisites"]);
                // "boss" is optional: when it is absent the null check short-circuits and the icon
                // is not a boss.
                icon.boss = node["boss"] != null && (bool) node["boss"];
                icon.yellowStarAnimatorController = yellowStar;
                icon.whiteStarAnimatorController = whiteStar;
                // Keyed by the level number that Icon stores in index. If a level appears twice,
                // the later icon replaces the earlier one in the dictionary.
                icons[icon.index] = icon;
            }
            // Runs only after every icon exists, because each connection looks up both ends. A
            // connection to a level with no icon in the layout throws KeyNotFoundException.
            foreach(LevelConnection connection in assets.levels.Connections) {
                Line(assets, container, icons[connection.from], icons[connection.to]);
            }
            foreach(JsonNode node in layout["packs"].AsArray()) {
                // The "pack" value indexes the levels' Packs list, whose name is used as both the
                // object's name and its label text.
                int index = (int) node["pack"];
                string name = assets.levels.Packs[index].name;
                // Each pack name is a 200 by 40 label centred on the layout's x and y.
                PackName pack = Kit.Text(name, container, Centred(new Vector2((float) node["x"], (float) node["y"]), 200f, 40f), name).gameObject.Add<PackName>();
                pack.levels = assets.levels;
                pack.index = index;
            }
            return scrollRect;
        }

        // An icon, named as its level's scene: the button with the dome, the island, the lock, the completed
        // badge and the label.
        static LevelIcon Icon (Assets assets, Transform container, int index, Vector2 at) {
            // The button's object is named after the level's filename, and Line later joins these
            // names to name each connection.
            Button button = Kit.Button(assets.levels.Metadata[index].filename, container, Centred(at, 100f, 100f));
            LevelIcon icon = button.gameObject.Add<LevelIcon>();
            icon.index = index;
            icon.levels = assets.levels;
            icon.button = button;
            icon.animator = button.animator;
            // Half intensity on each colour channel, with full alpha.
            icon.disabledTint = new Color(0.5f, 0.5f, 0.5f, 1f);
            // Every child rect is worked out from the same at as the button, so the parts line up.
            // The island is 40 below the centre, the completed badge 35 right and 35 up, and the
            // lock, background and texts are centred on it.
            icon.dome = Graphic<Image>("Dome", button.transform, Centred(at, 100f, 100f));
            // The islands field takes an array; here it holds one image.
            icon.islands = new[] { Graphic<Image>("Island", button.transform, Centred(at + new Vector2(0f, -40f), 100f, 30f)) };
            icon.locked = Kit.Ui("Locked", button.transform, Centred(at, 40f, 40f)).gameObject;
            icon.lockIcon = Graphic<Image>("Lock", icon.locked.transform, Centred(at, 40f, 40f));
            icon.completed = Graphic<Image>("Completed", button.transform, Centred(at + new Vector2(35f, 35f), 30f, 30f)).gameObject;
            icon.unlockedBackground = Graphic<Image>("Unlocked Background", button.transform, Centred(at, 60f, 60f));
            icon.unlockedText = Kit.Text("Unlocked Text", button.transform, Centred(at, 60f, 40f));
            icon.completedText = Kit.Text("Completed Text", button.transform, Centred(at, 60f, 40f));
            return icon;
        }

        // A line between two icons' edges, with its dashed and solid strokes.
        static void Line (Assets assets, Transform container, LevelIcon from, LevelIcon to) {
            // d runs from the first icon to the second. Its length and angle set the line's size
            // and turn.
            Vector2 a = from.transform.localPosition, b = to.transform.localPosition, d = b - a;
            // Shortens the line by 120, stopping it 60 short of each icon's centre. For icons at
            // (0, 0) and (300, 400), d is 500 long, so the line is 380 by 6 and centred on (150,
            // 200).
            Rect rect = Centred((a + b) * 0.5f, d.magnitude - 120f, 6f);
            RectTransform t = Kit.Ui(from.name + " > " + to.name, container, rect);
            // Turns the horizontal rect about z to point along d. In the example, atan2(400, 300)
            // gives about 53.13 degrees.
            t.localRotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(d.y, d.x) * Mathf.Rad2Deg);
            LevelConnectionLine line = t.gameObject.Add<LevelConnectionLine>();
            line.levels = assets.levels;
            line.from = from;
            line.to = to;
            // Icons are created through Kit.Ui-based buttons, so their transforms are cast to
            // RectTransform for the line's ends.
            line.start = (RectTransform) from.transform;
            line.end = (RectTransform) to.transform;
            line.interPackColor = new Color(0.8f, 0.8f, 0.8f, 1f);
            line.dashedLine = Graphic<DashedLine>("Dashed", t, rect);
            // Both strokes share the line's rect. A zero gap makes the second DashedLine draw
            // unbroken.
            line.solidLine = Graphic<DashedLine>("Solid", t, rect);
            line.solidLine.gap = 0f;
        }

        // The level select's buttons: the menu button, and the menu with its close button, hidden until opened.
        static LevelSelectButtons Buttons (Transform root) {
            LevelSelectButtons ui = Kit.Ui("Level Select Buttons", root, Kit.FullScreen).gameObject.Add<LevelSelectButtons>();
            ui.buttons = Kit.Group("Buttons", ui.transform, Kit.FullScreen);
            // The close button at 137 takes the same spot, 20 from the left and 100 below the top.
            ui.openMenu = Kit.Button("Menu", ui.buttons.transform, Kit.Rect(20f, Screen.height - 100f, 80f, 80f));
            ui.menu = Kit.Group("Menu Panel", ui.transform, Kit.FullScreen);
            ui.menuButtons = Kit.Group("Menu Buttons", ui.transform, Kit.FullScreen);
            ui.closeMenu = Kit.Button("Close Menu", ui.menuButtons.transform, Kit.Rect(20f, Screen.height - 100f, 80f, 80f));
            // The menu panel and its buttons start inactive and non-interactable; only openMenu is
            // usable at first.
            foreach(CanvasGroup group in new[] { ui.menu, ui.menuButtons }) {
                group.interactable = false;
                group.gameObject.SetActive(false);
            }
            return ui;
        }

        // The options menu: five headers in a ring around the screen's centre, each submenu's options laid out
        // around its header by a LayoutMenu, facing away from the ring.
        static void Options (Assets assets, LevelSelect levelSelect) {
            RectTransform root = Kit.Ui("Options Menu", levelSelect.ui.menu.transform, Kit.FullScreen);
            // Adds an Image filling the whole options menu behind its contents.
            root.gameObject.Add<Image>();
            RectTransform container = Kit.Ui("Options", root, Kit.FullScreen);
            // Gives a point on a circle of radius 160 around the centre. At 90 degrees it is (0,
            // 160); at 18 degrees it is about (152.2, 49.4).
            Vector2 Ring (float degrees) { return new Vector2(Mathf.Cos(degrees * Mathf.Deg2Rad), Mathf.Sin(degrees * Mathf.Deg2Rad)) * 160f; }
            // Each header button gets its own CanvasGroup. The group is returned through out so
            // OptionsMenu receives both the group and the button.
            Button Header (string name, float degrees, out CanvasGroup group) {
                group = Kit.Group(name + " Header", container, Kit.FullScreen);
                return Kit.Button(name, group.transform, Centred(Ring(degrees), 80f, 80f));
            }
            // Connectors start as 10 by 3 rects at the centre; their start and end are set once
            // the headers exist.
            ConnectionLine Connector (string name) { return Kit.Ui(name, container, Centred(Vector2.zero, 10f, 3f)).gameObject.Add<ConnectionLine>(); }
            ConnectionLine aboutToSettings = Connector("About to Settings"), aboutToProgress = Connector("About to Progress");

            // The five angles are 72 degrees apart, spacing the headers evenly around the ring,
            // with Achievements at the top.
            Button achievements = Header("Achievements", 90f, out CanvasGroup achievementsHeader);
            Button settings = Header("Settings", 162f, out CanvasGroup settingsHeader);
            Button progress = Header("Progress", 234f, out CanvasGroup progressHeader);
            Button saveAndQuit = Header("Save and Quit", 306f, out CanvasGroup saveAndQuitHeader);
            Button about = Header("About", 18f, out CanvasGroup aboutHeader);
            // The loading marker sits at the same ring point as the achievements button, at 20 by
            // 20, as its child.
            GameObject achievementsLoading = Kit.Ui("Loading", achievements.transform, Centred(Ring(90f), 20f, 20f)).gameObject;
            aboutToSettings.start = aboutToProgress.start = (RectTransform) about.transform;
            aboutToSettings.end = (RectTransform) settings.transform;
            aboutToProgress.end = (RectTransform) progress.transform;

            CanvasGroup settingsGroup = Kit.Group("Settings Menu", container, Kit.FullScreen);
            // Options are created at a placeholder rect at the origin; their placement is left to
            // the LayoutMenu built for their group.
            Toggle fullScreen = Kit.Control<Toggle>("Fullscreen", settingsGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Toggle allowPortrait = Kit.Control<Toggle>("Allow Portrait", settingsGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Slider music = Kit.Control<Slider>("Music Volume", settingsGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Slider sounds = Kit.Control<Slider>("Sounds Volume", settingsGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));

            CanvasGroup progressGroup = Kit.Group("Progress Menu", container, Kit.FullScreen);
            Button openClearProgress = Kit.Button("Clear Progress", progressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            // These controls sit in their own group, yet they are passed to the progress group's
            // layout alongside openClearProgress.
            CanvasGroup otherProgressGroup = Kit.Group("Other Progress Options", container, Kit.FullScreen);
            Toggle cloudSave = Kit.Control<Toggle>("Cloud Save", otherProgressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Toggle unlockAllLevels = Kit.Control<Toggle>("Unlock All Levels", otherProgressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Button switchProfile = Kit.Button("Switch Profile", otherProgressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            CanvasGroup clearProgressGroup = Kit.Group("Clear Progress Menu", container, Kit.FullScreen);
            Button yes = Kit.Button("Yes", clearProgressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Button no = Kit.Button("No", clearProgressGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));

            CanvasGroup aboutGroup = Kit.Group("About Menu", container, Kit.FullScreen);
            Button moreGames = Kit.Button("More Games", aboutGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Button rate = Kit.Button("Rate the Game", aboutGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));
            Button credits = Kit.Button("Credits", aboutGroup.transform, Kit.Rect(0f, 0f, 80f, 80f));

            // Lays Yes and No around the clear progress button, at radius 110 and 70 degrees
            // apart. Auto layout is turned off on it alone.
            LayoutMenu confirm = Layout(clearProgressGroup, openClearProgress, 110f, 0f, 70f, yes, no);
            confirm.autoLayout = false;

            // Added after its children, so that their connection lines have started when its Start lays them out.
            OptionsMenu options = root.gameObject.Add<OptionsMenu>();
            options.container = container;
            options.menu = levelSelect.ui.menu;
            options.buttons = levelSelect.ui.menuButtons;
            options.levelSelect = levelSelect;
            options.achievements = assets.achievements;
            options.googlePlayId = "com.example.trains";
            options.iTunesId = "1000000000";
            options.achievementsHeader = achievementsHeader;
            options.openAchievements = achievements;
            options.openAchievementsLoading = achievementsLoading;
            options.settingsHeader = settingsHeader;
            options.openSettings = settings;
            options.aboutHeader = aboutHeader;
            options.openAbout = about;
            options.progressHeader = progressHeader;
            options.openProgress = progress;
            options.saveAndQuitHeader = saveAndQuitHeader;
            options.saveAndQuit = saveAndQuit;
            options.settings = settingsGroup;
            // Each submenu's rotation is 360 minus its header's ring angle: settings 162 to 198,
            // progress 234 to 126, about 18 to 342.
            options.settingsLayout = Layout(settingsGroup, settings, 170f, 198f, 40f, fullScreen, allowPortrait, music, sounds);
            options.toggleFullScreen = fullScreen;
            options.allowPortrait = allowPortrait;
            options.music = music;
            options.sounds = sounds;
            options.progressOptions = progressGroup;
            options.progressLayout = Layout(progressGroup, progress, 170f, 126f, 40f, openClearProgress, cloudSave, unlockAllLevels, switchProfile);
            // Must come after the progress Layout call, which adds the LayoutMenuOption to
            // openClearProgress. Before that call, GetComponent would return null here.
            openClearProgress.GetComponent<LayoutMenuOption>().submenu = confirm;
            options.openClearProgress = openClearProgress;
            options.clearProgress = clearProgressGroup;
            options.yesClearProgress = yes;
            options.noClearProgress = no;
            options.otherProgressOptions = otherProgressGroup;
            options.cloudSave = cloudSave;
            // Both markers are 40 by 40 children of the cloud save toggle.
            options.cloudSaveBox = Kit.Ui("Cloud Save Box", cloudSave.transform, Kit.Rect(0f, 0f, 40f, 40f)).gameObject;
            options.cloudSaveLoading = Kit.Ui("Cloud Save Loading", cloudSave.transform, Kit.Rect(0f, 0f, 40f, 40f)).gameObject;
            options.unlockAllLevels = unlockAllLevels;
            options.switchProfile = switchProfile;
            options.about = aboutGroup;
            options.aboutLayout = Layout(aboutGroup, about, 170f, 342f, 40f, moreGames, rate, credits);
            options.moreGames = moreGames;
            options.rateTheGame = rate;
            options.credits = credits;
            options.aboutToSettings = aboutToSettings;
            options.aboutToProgress = aboutToProgress;
            // Each array lists a menu's controls as RectTransforms, its header or opening button
            // first.
            options.topLevelMenu = Rects(achievements, settings, progress, saveAndQuit, about);
            options.settingsMenu = Rects(settings, fullScreen, allowPortrait, music, sounds);
            options.progressMenu = Rects(progress, openClearProgress, cloudSave, unlockAllLevels, switchProfile);
            options.clearProgressMenu = Rects(openClearProgress, yes, no);
            options.aboutMenu = Rects(about, moreGames, rate, credits);
        }

        // The demo build's options menu in place of the regular one: two headers, unlock all levels and clear
        // progress. It is on the menu object itself, shown as the scene loads, so that its Awake hides it.
        static void DemoOptions (LevelSelect levelSelect) {
            CanvasGroup menu = levelSelect.ui.menu;
            // Undoes the SetActive(false) from Buttons so that the component added below wakes
            // with the scene; the group stays non-interactable.
            menu.gameObject.SetActive(true);
            RectTransform container = Kit.Ui("Options", menu.transform, Kit.FullScreen);
            CanvasGroup unlockHeader = Kit.Group("Unlock All Levels Header", container, Kit.FullScreen);
            // The two buttons sit 100 left and 100 right of the screen's centre.
            Button unlock = Kit.Button("Unlock All Levels", unlockHeader.transform, Centred(new Vector2(-100f, 0f), 80f, 80f));
            CanvasGroup clearHeader = Kit.Group("Clear Progress Header", container, Kit.FullScreen);
            Button clear = Kit.Button("Clear Progress", clearHeader.transform, Centred(new Vector2(100f, 0f), 80f, 80f));
            OptionsMenuDemo options = menu.gameObject.Add<OptionsMenuDemo>();
            options.container = container;
            options.menu = menu;
            options.buttons = levelSelect.ui.menuButtons;
            options.levelSelect = levelSelect;
            options.unlockAllLevelsHeader = unlockHeader;
            options.clearProgressHeader = clearHeader;
            options.unlockAllLevelsButton = unlock;
            options.openClearProgress = clear;
            options.topLevelMenu = Rects(unlock, clear);
        }

        /// <summary>
        /// The cast throws InvalidCastException for any selectable whose transform is not a
        /// RectTransform.
        /// </summary>
        static RectTransform[] Rects (params Selectable[] selectables) { return selectables.Select(s => (RectTransform) s.transform).ToArray(); }

        // A submenu's options laid out around a centre: each at the radius, turned by the step from the next.
        static LayoutMenu Layout (CanvasGroup group, Selectable center, float radius, float rotation, float step, params Selectable[] options) {
            LayoutMenu layout = group.gameObject.Add<LayoutMenu>();
            layout.center = (RectTransform) center.transform;
            // Equal x and y radii place the options on a circle rather than an ellipse.
            layout.radius = new Vector2(radius, radius);
            layout.rotationAtCenter = rotation;
            layout.rotationStep = step;
            layout.autoLayout = true;
            // Each option receives a newly added LayoutMenuOption, the component that Options
            // later reads back from openClearProgress.
            layout.options = options.Select(o => o.gameObject.Add<LayoutMenuOption>()).ToArray();
            return layout;
        }
    }
}
