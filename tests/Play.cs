// Starts the game as the example does, in a fresh data folder, and plays it frame by frame.
using System;
using System.IO;
using System.Linq;
using Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests {
    class Play {
        public readonly Player player;
        public readonly string data;
        readonly Action<Settings> configure;

        // Every folder that the tests make lies in one, removed as the test run ends.
        static readonly string root = Path.Combine(Path.GetTempPath(), "trains-tests-" + Environment.ProcessId);

        static Play () {
            Debug.quiet = true;
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => { if(Directory.Exists(root)) Directory.Delete(root, true); };
        }

        public static string NewFolder (string name = "data") { return Path.Combine(root, name + "-" + Guid.NewGuid().ToString("N")); }

        public Play (string data = null, Action<Settings> configure = null, int level = -1, Action<GameState> progress = null) {
            this.data = data ?? NewFolder();
            if(level >= 0) {
                PlayingLevel(this.data, level, progress);
            }
            this.configure = configure;
            Settings settings = new Settings { data = this.data };
            configure?.Invoke(settings);
            player = new Player(settings);
            player.Wait(0.5f);
        }

        // A profile that was playing that level when the program last stopped, saved as the game saves it.
        static void PlayingLevel (string data, int level, Action<GameState> progress) {
            Profiles.ProfilesState profiles = new Profiles.ProfilesState();
            profiles.profiles.Add(new Profiles.Profile("profile_1", "", DateTime.UtcNow) { fresh = false });
            GameState state = new GameState { id = GameState.GenerateId(), lastPlayed = level };
            progress?.Invoke(state);
            Directory.CreateDirectory(Path.Combine(data, "profile_1"));
            File.WriteAllText(Path.Combine(data, "profiles"), JsonUtility.ToJson(profiles));
            File.WriteAllText(Path.Combine(data, "profile_1", "progress"), JsonUtility.ToJson(state));
        }

        // A new start of the program on the same data folder, with the same settings.
        public Play Restart () { return new Play(data, configure); }

        public static T Find<T> () where T : UnityEngine.Object { return UnityEngine.Object.FindObjectOfType<T>(); }

        public Level Level { get { return Find<Level>(); } }

        public void WaitUntil (Func<bool> condition, float seconds = 30f) {
            for(float t = 0f; t < seconds; t += Player.FrameTime) {
                if(condition()) {
                    return;
                }
                player.Frame();
            }
            Assert.True(condition(), "waited " + seconds + " s in vain\n" + player.Show());
        }

        // What the stand-ins print and what the game logs while the action runs.
        public static string Output (Action action) {
            StringWriter output = new StringWriter();
            TextWriter standardOut = Console.Out, standardError = Console.Error;
            Console.SetOut(output);
            Console.SetError(output);
            Debug.quiet = false;
            try {
                action();
            }
            finally {
                Console.SetOut(standardOut);
                Console.SetError(standardError);
                Debug.quiet = true;
            }
            return output.ToString();
        }

        // A profile saved at the level select with this progress; a key on the title opens it.
        public static Play AtLevelSelect (Action<GameState> progress = null, Action<Settings> configure = null) {
            Play play = new Play(configure: configure, level: 0, progress: s => { s.playing = false; progress?.Invoke(s); });
            play.player.Tap("Space");
            play.Arrive("Level Select");
            return play;
        }

        // From the title, a key opens the default profile and goes to the last level played.
        public Play IntoLevel () {
            player.Tap("Space");
            WaitUntil(() => Find<FatController>().Scene != null && !Find<FatController>().Transitioning && Find<Simulator>().Ready);
            return this;
        }

        // Waits until the game has settled in that scene (null: the title screen).
        public void Arrive (string scene, float seconds = 30f) {
            WaitUntil(() => Find<FatController>().Scene == scene && !Find<FatController>().Transitioning, seconds);
        }

        public void NoErrors () { Assert.Empty(Debug.errors); }

        public static Vector2i[] Tiles (string path) {
            return path.Split(' ').Select(Player.Tile).ToArray();
        }
    }
}
