// The engine's part: applies the settings, loads the assets, registers the scenes, loads the main scene and
// runs the frames; input is fed as a player would give it (pointer, keys, buttons), so that it reaches the
// game through the event system and the Input stand-in.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    public class Settings {
        public string data = "data";
        public string assets;
        public RuntimePlatform platform = RuntimePlatform.LinuxPlayer;
        public SystemLanguage language = SystemLanguage.English;
        public bool steam;
        public string statsUrl = "http://127.0.0.1:8765";
        public int seed = 1;
        public bool demo;
        public bool trailer;
        public string scene;
        public string cloud;

        // From the environment first, then the command line: --data, --assets, --platform, --language,
        // --steam, --stats-url, --seed, --demo, --trailer, --scene, --cloud.
        public static Settings Read (string[] args) {
            Settings s = new Settings();
            Dictionary<string, string> values = new Dictionary<string, string>();
            foreach(string key in new[] { "data", "assets", "platform", "language", "steam", "stats-url", "seed", "demo", "trailer", "scene", "cloud" }) {
                string env = Environment.GetEnvironmentVariable("TRAINS_" + key.ToUpperInvariant().Replace('-', '_'));
                if(env != null) {
                    values[key] = env;
                }
            }
            for(int i = 0; i < args.Length; i++) {
                if(args[i].StartsWith("--")) {
                    string key = args[i].Substring(2);
                    values[key] = (key == "steam" || key == "demo" || key == "trailer") && (i + 1 >= args.Length || args[i + 1].StartsWith("--")) ? "1" : args[++i];
                }
            }
            foreach(KeyValuePair<string, string> v in values) {
                switch(v.Key) {
                    case "data": s.data = v.Value; break;
                    case "assets": s.assets = v.Value; break;
                    case "platform": s.platform = (RuntimePlatform) Enum.Parse(typeof(RuntimePlatform), v.Value, true); break;
                    case "language": s.language = (SystemLanguage) Enum.Parse(typeof(SystemLanguage), v.Value, true); break;
                    case "steam": s.steam = v.Value == "1" || v.Value == "true"; break;
                    case "stats-url": s.statsUrl = v.Value; break;
                    case "seed": s.seed = int.Parse(v.Value); break;
                    case "demo": s.demo = v.Value == "1" || v.Value == "true"; break;
                    case "trailer": s.trailer = v.Value == "1" || v.Value == "true"; break;
                    case "scene": s.scene = v.Value; break;
                    case "cloud": s.cloud = v.Value; break;
                    default: throw new ArgumentException("Unknown setting: " + v.Key);
                }
            }
            return s;
        }

        // The repository's assets/ folder, found from the working folder or the program's own.
        public string AssetsFolder () {
            if(assets != null) {
                return assets;
            }
            foreach(string start in new[] { Directory.GetCurrentDirectory(), AppContext.BaseDirectory }) {
                for(DirectoryInfo dir = new DirectoryInfo(start); dir != null; dir = dir.Parent) {
                    if(File.Exists(Path.Combine(dir.FullName, "assets", "LevelDatabase.json"))) {
                        return Path.Combine(dir.FullName, "assets");
                    }
                }
            }
            throw new DirectoryNotFoundException("assets/ not found; set --assets");
        }
    }

    public class Player {
        public const float FrameTime = 1f / 60f;

        public readonly Settings settings;
        internal readonly Assets assets;

        public Player (Settings settings) {
            this.settings = settings;
            Engine.Reset();
            TitleScreen.forceMultipleSlots = false;
            Credits.warp = false;
            Application.persistentDataPath = Path.GetFullPath(settings.data);
            Application.platform = settings.platform;
            Application.systemLanguage = settings.language;
            Steamworks.SteamAPI.running = settings.steam;
            WWW.serverBaseUrl = settings.statsUrl;
            GooglePlayGames.PlayGamesPlatform.cloudFolder = settings.cloud == null ? null : Path.GetFullPath(settings.cloud);
            Input.mousePresent = !Application.isMobilePlatform;
            Screen.SetResolution(1280, 720, false);
            UnityEngine.Random.InitState(settings.seed);
            assets = new Assets(settings.AssetsFolder());
            Resources.folder = assets.Path("Resources");
            foreach(LevelMetadata level in assets.levels.Metadata) {
                string file = assets.Path(Path.Combine("levels", level.filename + ".txt"));
                Engine.RegisterScene(level.filename, () => new LevelScene(assets, file).Build());
            }
            Engine.RegisterScene(MainScene.Name, () => MainScene.Build(assets, settings));
            Engine.RegisterScene(LevelSelectScene.Name, () => LevelSelectScene.Build(assets, settings.demo));
            Engine.RegisterScene(CreditsScene.Name, () => CreditsScene.Build(assets));
            ToolScenes.Register();
            Engine.LoadScene(settings.scene ?? MainScene.Name);
        }

        public bool Quit { get { return Engine.QuitRequested; } }

        public void Frame () { Engine.Step(FrameTime); }

        public void Wait (float seconds) {
            for(float t = 0f; t < seconds && !Quit; t += FrameTime) {
                Frame();
            }
        }

        // What a name stands for on the screen: the active object of that name, its centre on the screen.
        public static GameObject Find (string name) {
            return UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject).FirstOrDefault(go => go.name == name && go.activeInHierarchy)
                ?? throw new ArgumentException("Nothing named '" + name + "' is showing.");
        }

        public static Vector2 ScreenCentre (GameObject go) {
            RectTransform rect = (RectTransform) go.transform;
            return (Vector2) rect.TransformPoint(rect.rect.center);
        }

        // A board tile written "X,Y".
        public static Vector2i Tile (string xy) {
            string[] parts = xy.Split(',');
            return new Vector2i(int.Parse(parts[0]), int.Parse(parts[1]));
        }

        // A tile's centre on the screen, on the raised plane that the board's pieces stand on.
        public Vector2 TileOnScreen (Vector2i tile) {
            Level level = UnityEngine.Object.FindObjectOfType<Level>() ?? throw new ArgumentException("No level is showing.");
            return Camera.main.WorldToScreenPoint(level.container.TransformPoint(tile.ToVector3() + new Vector3(0f, 0.3f, 0f)));
        }

        // Moves the mouse or, where there is none, the finger that is held down.
        public void Pointer (Vector2 position) {
            if(finger != null) {
                Finger(position, TouchPhase.Moved);
                return;
            }
            Input.mousePosition = position;
            Frame();
        }

        Vector2? finger;

        // Where no mouse is present, one finger touches, moves or lifts for a frame, then stays still where it is.
        void Finger (Vector2 position, TouchPhase phase) {
            Input.touches = new[] { new Touch { position = position, phase = phase } };
            Frame();
            finger = phase == TouchPhase.Ended ? (Vector2?) null : position;
            Input.touches = finger == null ? null : new[] { new Touch { position = position, phase = TouchPhase.Stationary } };
        }

        public void Click (string name) { Click(ScreenCentre(Find(name))); }

        // Where no mouse is present, a click is a tap of a finger.
        public void Click (Vector2 position) {
            if(!Input.mousePresent) {
                Fingers(new[] { position }, new[] { position }, 1);
                return;
            }
            Pointer(position);
            Input.SetMouseButton(0, true);
            Frame();
            Input.SetMouseButton(0, false);
            Frame();
        }

        public void Hold (Vector2 position) {
            if(!Input.mousePresent) {
                Finger(position, TouchPhase.Began);
                return;
            }
            Pointer(position);
            Input.SetMouseButton(0, true);
            Frame();
        }

        public void Release () {
            if(finger != null) {
                Finger(finger.Value, TouchPhase.Ended);
                return;
            }
            Input.SetMouseButton(0, false);
            Frame();
        }

        // Presses on the first tile, moves through the others a few frames a tile, and lets go on the last.
        public void Drag (IList<Vector2i> tiles, int framesPerTile = 6) {
            Hold(TileOnScreen(tiles[0]));
            for(int i = 1; i < tiles.Count; i++) {
                Vector2 from = TileOnScreen(tiles[i - 1]), to = TileOnScreen(tiles[i]);
                for(int f = 1; f <= framesPerTile; f++) {
                    Pointer(Vector2.Lerp(from, to, (float) f / framesPerTile));
                }
            }
            Release();
        }

        // Fingers on the screen: each moves from its start to its end over the frames, then lifts.
        public void Fingers (Vector2[] from, Vector2[] to, int frames = 10) {
            for(int f = 0; f <= frames; f++) {
                Input.touches = from.Select((p, i) => new Touch { fingerId = i, position = Vector2.Lerp(p, to[i], (float) f / frames), phase = f == 0 ? TouchPhase.Began : TouchPhase.Moved }).ToArray();
                Frame();
            }
            Input.touches = to.Select((p, i) => new Touch { fingerId = i, position = p, phase = TouchPhase.Ended }).ToArray();
            Frame();
            Input.touches = null;
            Frame();
        }

        static Vector2 ScreenMiddle { get { return new Vector2(Screen.width, Screen.height) * 0.5f; } }

        // Drags across the screen from its middle by the offset, with the mouse or, where there is none, a finger.
        public void Pan (Vector2 offset, int frames = 10) {
            if(!Input.mousePresent) {
                Fingers(new[] { ScreenMiddle }, new[] { ScreenMiddle + offset }, frames);
                return;
            }
            Hold(ScreenMiddle);
            for(int f = 1; f <= frames; f++) {
                Pointer(ScreenMiddle + offset * f / frames);
            }
            Release();
        }

        // Two fingers either side of the screen's middle, moving from one distance apart to the other.
        public void Pinch (float from, float to) {
            Vector2 a = new Vector2(from * 0.5f, 0f), b = new Vector2(to * 0.5f, 0f);
            Fingers(new[] { ScreenMiddle - a, ScreenMiddle + a }, new[] { ScreenMiddle - b, ScreenMiddle + b });
        }

        // An input button ("Play", "Undo", ...) or, where the name is one, a key.
        public void Press (string name, bool pressed) {
            if(Enum.TryParse(name, true, out KeyCode key)) {
                Input.SetKey(key, pressed);
            }
            else {
                Input.SetButton(name, pressed);
            }
            Frame();
        }

        public void Tap (string name) {
            Press(name, true);
            Press(name, false);
        }

        public void SetSlider (string name, float value) {
            Find(name).GetComponent<Slider>().value = value;
            Frame();
        }

        public void Choose (string name, int option) {
            Find(name).GetComponent<Dropdown>().value = option;
            Frame();
        }

        public void Type (string name, string text) {
            Find(name).GetComponent<InputField>().text = text;
            Frame();
        }

        public void SetToggle (string name, bool on) {
            if(Find(name).GetComponent<Toggle>().isOn != on) {
                Click(name);
            }
        }

        // The window loses its focus, or a phone sends the app to the background.
        public void Background () {
            Engine.Broadcast("OnApplicationFocus", false);
            Engine.Broadcast("OnApplicationPause", true);
            Frame();
        }

        public string Show () { return ScreenText.Describe(); }
    }
}
