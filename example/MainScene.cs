// Builds the main scene: the game object (Config, Profiles, Progress, Logger, FatController), the music
// channels, the title screen, a placeholder camera and the event system; the demo kiosk's auto-reset (on only
// in a demo build), the screen timeout kept off while touching (Android), the full screen resolution fixed
// (macOS), and, in a trailer build, the trailer camera controls.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example {
    /// <summary>
    /// The main scene's objects are created in code with their fields set, and the scene's name is
    /// kept as a constant.
    /// </summary>
    static class MainScene {
        public const string Name = "Main";

        /// <summary>
        /// Demo is always built and only switched off by DemoOnly, while the trailer controls exist
        /// only when settings.trailer is set.
        /// </summary>
        public static void Build (Assets assets, Settings settings) {
            GameObject game = new GameObject("Game");
            Config config = game.Add<Config>();
            // One mixer, as one mixer asset in a scene: Config sets its music and sounds volumes, each music
            // channel its own.
            AudioMixer mixer = new AudioMixer("musicVolume", "soundsVolume", "menuVolume", "ambienceVolume", "overlayVolume", "creditsVolume");
            // The mixer's parameter names match the channels' volume parameters, since Channel
            // appends "Volume" to menu, ambience, overlay and credits.
            config.audioMixer = mixer;
            config.sounds = assets.sounds;
            // The value passed is 6 inches.
            config.minimumPortraitScreenSizeInches = 6f;
            game.Add<GooglePlayGameServices>();
            game.Add<Profiles>();
            Progress progress = game.Add<Progress>();
            progress.achievements = assets.achievements;
            progress.levels = assets.levels;
            game.Add<Logger>();
            FatController controller = game.Add<FatController>();
            controller.levels = assets.levels;
            controller.sounds = assets.sounds;
            controller.strings = assets.strings;
            controller.queuedDeltaTimeScale = 2f;
            controller.trackCurveMaterial = assets.Material("track curve");
            // A one-element array holding the "beam" material.
            controller.beamMaterials = new[] { assets.Material("beam") };

            Music(assets, mixer);
            TitleScreen(assets);
            // Tagged MainCamera so that Camera.main finds it, then handed to the controller.
            GameObject camera = Kit.Node("Placeholder Camera");
            camera.tag = "MainCamera";
            camera.Add<Camera>();
            controller.placeholderCamera = camera;
            // The drag threshold is given as 10 at 96 dpi; SetDragThresholdByDPI scales it from
            // that value.
            Kit.Node("EventSystem").Add<EventSystem>().gameObject.Add<SetDragThresholdByDPI>().dragThresholdAt96dpi = 10;
            // The delay is set to 30.
            Kit.Node("Screen Timeout").Add<DelayScreenTimeout>().delay = 30f;
            Kit.Node("Full Screen Resolution").Add<FixFullScreenResolution>();
            Demo(assets, controller, progress, settings.demo);
            if(settings.trailer) {
                TrailerCameraControls(assets);
            }
        }

        // The kiosk demo's auto-reset, with its warning. In a regular build DemoOnly turns the object off as it
        // wakes, so that it neither resets nor tells Logger that this is a demo.
        static void Demo (Assets assets, FatController controller, Progress progress, bool demo) {
            RectTransform root = Kit.Ui("Demo", null, Kit.FullScreen);
            if(!demo) {
                // Added before AutoReset so that AutoReset is built into the same object that
                // DemoOnly will switch off.
                root.gameObject.Add<DemoOnly>();
            }
            AudioSource audio = root.gameObject.Add<AudioSource>();
            AutoReset reset = root.gameObject.Add<AutoReset>();
            reset.audio = audio;
            reset.controller = controller;
            reset.progress = progress;
            reset.sounds = assets.sounds;
            reset.background = Kit.Ui("Reset Background", root, Kit.FullScreen).gameObject.Add<Image>();
            reset.text = Kit.Text("Reset Warning", root, Kit.Rect(240f, 330f, 800f, 60f));
            // The reset runs on 60 and 5, and the warning's {0} is a format slot for a value
            // filled in when it is shown.
            reset.totalTime = 60f;
            reset.visibleTime = 5f;
            reset.resetWarning = "Returning to the title screen in {0}";
        }

        // The trailer camera controls: its settings panel, hidden as it starts, and the ranges of its settings.
        static void TrailerCameraControls (Assets assets) {
            RectTransform root = Kit.Ui("Trailer Camera Controls", null, Kit.Rect(20f, 120f, 300f, 480f));
            TrailerCameraControls controls = root.gameObject.Add<TrailerCameraControls>();
            controls.sounds = assets.sounds;
            // The panel repeats the root's rect, and it is the object passed as container.
            RectTransform panel = Kit.Ui("Camera Controls", root, Kit.Rect(20f, 120f, 300f, 480f));
            controls.container = panel.gameObject;
            controls.toggleTransitionEase = Kit.Control<Dropdown>("Transition Ease", panel, Kit.Rect(40f, 520f, 260f, 40f));
            controls.toggleTransitionTime = Kit.Control<InputField>("Transition Time", panel, Kit.Rect(40f, 460f, 260f, 40f));
            controls.analogueStickPanSmoothing = Kit.Control<Slider>("Pan Smoothing", panel, Kit.Rect(40f, 400f, 260f, 40f));
            controls.analogueStickPanSpeed = Kit.Control<Slider>("Pan Speed", panel, Kit.Rect(40f, 340f, 260f, 40f));
            controls.triggerZoomSmoothing = Kit.Control<Slider>("Zoom Smoothing", panel, Kit.Rect(40f, 280f, 260f, 40f));
            controls.triggerZoomSpeed = Kit.Control<Slider>("Zoom Speed", panel, Kit.Rect(40f, 220f, 260f, 40f));
            // Each setting's range is given as a minimum and maximum pair: pan smoothing 0.02 to
            // 0.5, pan speed 50 to 1000, zoom smoothing 0.02 to 0.5, zoom speed 0.1 to 2.
            controls.minimumAnalogueStickPanSmoothing = 0.02f;
            controls.maximumAnalogueStickPanSmoothing = 0.5f;
            controls.minimumAnalogueStickPanSpeed = 50f;
            controls.maximumAnalogueStickPanSpeed = 1000f;
            controls.minimumTriggerZoomSmoothing = 0.02f;
            controls.maximumTriggerZoomSmoothing = 0.5f;
            controls.minimumTriggerZoomSpeed = 0.1f;
            controls.maximumTriggerZoomSpeed = 2f;
        }

        static void Music (Assets assets, AudioMixer mixer) {
            Music music = Kit.Node("Music").Add<Music>();
            music.menu = Channel(music, assets, mixer, "menu");
            music.ambience = Channel(music, assets, mixer, "ambience");
            music.overlay = Channel(music, assets, mixer, "overlay");
            music.credits = Channel(music, assets, mixer, "credits");
        }

        /// <summary>
        /// Each channel is an AudioSource on a child of the Music object. It routes through a new
        /// mixer group of the same name, and its volume parameter is the name plus "Volume", such
        /// as "menuVolume".
        /// </summary>
        static Music.AudioSourceWithMixerVolumeParameter Channel (Music music, Assets assets, AudioMixer mixer, string name) {
            AudioSource audio = Kit.Node(name, music.transform).Add<AudioSource>();
            audio.outputAudioMixerGroup = new AudioMixerGroup { name = name, audioMixer = mixer };
            return new Music.AudioSourceWithMixerVolumeParameter { sounds = assets.sounds, audio = audio, volumeParameter = name + "Volume" };
        }

        static void TitleScreen (Assets assets) {
            RectTransform root = Kit.Ui("Title Screen", null, Kit.FullScreen);
            // Positions below are laid out for 1280 by 720. The title spans 340 to 940 and play
            // spans 440 to 840, both centred on 640.
            root.gameObject.Add<CanvasDPIResolutionScaler>().referenceResolution = new Vector2(1280f, 720f);
            TitleScreen title = root.gameObject.Add<TitleScreen>();
            title.group = root.gameObject.Add<CanvasGroup>();
            title.container = Kit.Ui("Container", root, Kit.FullScreen);
            title.content = Kit.Ui("Content", title.container, Kit.FullScreen);
            title.background = Kit.Button("Background", title.content, Kit.FullScreen);
            title.background.gameObject.Add<HandleSelectableOuterHitbox>();
            Kit.Label("Title", title.content, Kit.Rect(340f, 440f, 600f, 120f), assets.strings, "title_name");
            title.play = Kit.Label("Play", title.content, Kit.Rect(440f, 200f, 400f, 60f), assets.strings, "title_play").gameObject;
            title.slots = Kit.Ui("Slots", title.content, Kit.Rect(240f, 120f, 800f, 200f)).gameObject;
            // Slots span 240 to 480, 520 to 760 and 800 to 1040, with 40 between them, matching
            // the 240 to 1040 slots rect.
            title.slotA = Kit.Button("Slot A", title.slots.transform, Kit.Rect(240f, 120f, 240f, 200f));
            title.slotB = Kit.Button("Slot B", title.slots.transform, Kit.Rect(520f, 120f, 240f, 200f));
            title.slotC = Kit.Button("Slot C", title.slots.transform, Kit.Rect(800f, 120f, 240f, 200f));
            title.slotADescription = Kit.Text("Slot A Description", title.slotA.transform, Kit.Rect(240f, 120f, 240f, 40f));
            title.slotBDescription = Kit.Text("Slot B Description", title.slotB.transform, Kit.Rect(520f, 120f, 240f, 40f));
            title.slotCDescription = Kit.Text("Slot C Description", title.slotC.transform, Kit.Rect(800f, 120f, 240f, 40f));
            foreach(Button slot in new[] { title.slotA, title.slotB, title.slotC }) {
                OuterHitbox(slot);
            }
            // Slots are hidden once built; only the title, play label, background and close button
            // show at first.
            title.slots.SetActive(false);
            // Unlike the fixed layout above, close and version use the current Screen size. They
            // sit 80 from the top right and 20 from the bottom right.
            title.close = Kit.Button("Close", title.content, Kit.Rect(Screen.width - 80f, Screen.height - 80f, 60f, 60f));
            title.close.gameObject.Add<DisableOnMobile>();
            Kit.Text("Version", title.content, Kit.Rect(Screen.width - 140f, 20f, 120f, 30f)).gameObject.Add<ShowVersionNumber>();
        }

        // A control's outer hitbox, for fingers: a capsule the size of the control, padded by DPIScaleHitbox on a
        // mobile platform, on the layer where HandleSelectableOuterHitbox looks for the control nearest a tap.
        static void OuterHitbox (Selectable control) {
            RectTransform rect = (RectTransform) control.transform;
            // The hitbox covers the control's rect, taking its position as the centre. A control
            // at (360, 220) sized 240 by 200 gives a hitbox from (240, 120), 240 by 200.
            RectTransform hitbox = Kit.Ui("Hitbox", rect, new Rect((Vector2) rect.position - rect.sizeDelta * 0.5f, rect.sizeDelta));
            hitbox.gameObject.layer = 11;
            hitbox.gameObject.Add<SetCapsuleCollider2DSizeToRectTransformSize>();
            // A quarter of an inch of padding on each axis.
            hitbox.gameObject.Add<DPIScaleHitbox>().paddingInInches = new Vector2(0.25f, 0.25f);
        }
    }
}
