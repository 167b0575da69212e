// Builds the main scene: the game object (Config, Profiles, Progress, Logger, FatController), the music
// channels, the title screen, a placeholder camera and the event system.
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Example {
    static class MainScene {
        public const string Name = "Main";

        public static void Build (Assets assets) {
            GameObject game = new GameObject("Game");
            Config config = game.Add<Config>();
            config.audioMixer = new AudioMixer("musicVolume", "soundsVolume");
            config.sounds = assets.sounds;
            config.minimumPortraitScreenSizeInches = 6f;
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
            controller.beamMaterials = new[] { assets.Material("beam") };

            Music(assets);
            TitleScreen(assets);
            GameObject camera = Kit.Node("Placeholder Camera");
            camera.tag = "MainCamera";
            camera.Add<Camera>();
            controller.placeholderCamera = camera;
            Kit.Node("EventSystem").Add<EventSystem>();
        }

        static void Music (Assets assets) {
            Music music = Kit.Node("Music").Add<Music>();
            AudioMixer mixer = new AudioMixer("menuVolume", "ambienceVolume", "overlayVolume", "creditsVolume");
            music.menu = Channel(music, assets, mixer, "menu");
            music.ambience = Channel(music, assets, mixer, "ambience");
            music.overlay = Channel(music, assets, mixer, "overlay");
            music.credits = Channel(music, assets, mixer, "credits");
        }

        static Music.AudioSourceWithMixerVolumeParameter Channel (Music music, Assets assets, AudioMixer mixer, string name) {
            AudioSource audio = Kit.Node(name, music.transform).Add<AudioSource>();
            audio.outputAudioMixerGroup = new AudioMixerGroup { name = name, audioMixer = mixer };
            return new Music.AudioSourceWithMixerVolumeParameter { sounds = assets.sounds, audio = audio, volumeParameter = name + "Volume" };
        }

        static void TitleScreen (Assets assets) {
            RectTransform root = Kit.Ui("Title Screen", null, Kit.FullScreen);
            TitleScreen title = root.gameObject.Add<TitleScreen>();
            title.group = root.gameObject.Add<CanvasGroup>();
            title.container = Kit.Ui("Container", root, Kit.FullScreen);
            title.content = Kit.Ui("Content", title.container, Kit.FullScreen);
            title.background = Kit.Button("Background", title.content, Kit.FullScreen);
            Kit.Label("Title", title.content, Kit.Rect(340f, 440f, 600f, 120f), assets.strings, "title_name");
            title.play = Kit.Label("Play", title.content, Kit.Rect(440f, 200f, 400f, 60f), assets.strings, "title_play").gameObject;
            title.slots = Kit.Ui("Slots", title.content, Kit.Rect(240f, 120f, 800f, 200f)).gameObject;
            title.slotA = Kit.Button("Slot A", title.slots.transform, Kit.Rect(240f, 120f, 240f, 200f));
            title.slotB = Kit.Button("Slot B", title.slots.transform, Kit.Rect(520f, 120f, 240f, 200f));
            title.slotC = Kit.Button("Slot C", title.slots.transform, Kit.Rect(800f, 120f, 240f, 200f));
            title.slotADescription = Kit.Text("Slot A Description", title.slotA.transform, Kit.Rect(240f, 120f, 240f, 40f));
            title.slotBDescription = Kit.Text("Slot B Description", title.slotB.transform, Kit.Rect(520f, 120f, 240f, 40f));
            title.slotCDescription = Kit.Text("Slot C Description", title.slotC.transform, Kit.Rect(800f, 120f, 240f, 40f));
            title.slots.SetActive(false);
            title.close = Kit.Button("Close", title.content, Kit.Rect(Screen.width - 80f, Screen.height - 80f, 60f, 60f));
        }
    }
}
