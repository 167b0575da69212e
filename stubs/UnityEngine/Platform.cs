// Stand-in for Unity's platform services: Application, Screen, SystemInfo, Resources, LayerMask, Social and
// WWW. Their settings (data folder, platform, language, screen, stats server) are set by the example.
using System;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using UnityEngine.SocialPlatforms;

namespace UnityEngine {
    public enum RuntimePlatform { OSXPlayer = 1, WindowsPlayer = 2, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }

    public enum SystemLanguage {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application {
        public static string persistentDataPath { get; set; } = Path.Combine(Path.GetTempPath(), "unity-data");

        public static RuntimePlatform platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static SystemLanguage systemLanguage { get; set; } = SystemLanguage.English;

        public static string version { get; set; } = "1.0";

        public static bool isPlaying { get { return true; } }

        public static bool isMobilePlatform { get { return platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer; } }

        /// <summary>
        /// This only prints the address. Unity hands it to the system to open.
        /// </summary>
        public static void OpenURL (string url) { Console.WriteLine("[open url] " + url); }

        public static void Quit () {
            Engine.Broadcast("OnApplicationQuit");
            Engine.QuitRequested = true;
        }
    }

    public struct Resolution {
        public int width;
        public int height;
    }

    public static class SleepTimeout {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen {
        public static int width { get; set; } = 1280;

        public static int height { get; set; } = 720;

        public static float dpi { get; set; } = 96f;

        public static bool fullScreen { get; set; }

        public static bool autorotateToPortrait { get; set; }

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static Resolution currentResolution { get; set; } = new Resolution { width = 1920, height = 1080 };

        public static void SetResolution (int width, int height, bool fullscreen) {
            Screen.width = width;
            Screen.height = height;
            fullScreen = fullscreen;
        }
    }

    public static class SystemInfo {
        /// <summary>
        /// This gives the machine name, where Unity gives the hardware model of the device.
        /// </summary>
        public static string deviceModel { get { return Environment.MachineName; } }
    }

    public class TextAsset : Object {
        public TextAsset (string text) { this.text = text; }

        public string text { get; }
    }

    public static class Resources {
        // The folder that stands for the player's Resources.
        public static string folder { get; set; } = "Resources";

        public static T Load<T> (string path) where T : Object {
            string file = Path.Combine(folder, path);
            // Only TextAsset is loaded here, and the path must name the file exactly, extension
            // included. Unity's Resources.Load takes the path without an extension and loads any
            // asset type; other types give null here.
            if(typeof(T) == typeof(TextAsset) && File.Exists(file)) {
                return (T) (Object) new TextAsset(File.ReadAllText(file)) { name = Path.GetFileNameWithoutExtension(path) };
            }
            return null;
        }
    }

    public static class LayerMask {
        static readonly string[] names = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI" };

        /// <summary>
        /// Only the built-in layer names are known here. Any layer named in the project settings
        /// gives -1, while Unity finds it.
        /// </summary>
        public static int NameToLayer (string layerName) { return Array.IndexOf(names, layerName); }
    }

    public static class Social {
        // No sign-in service stands behind this: a user never authenticates.
        class Platform : ISocialPlatform, ILocalUser {
            public ILocalUser localUser { get { return this; } }

            public bool authenticated { get { return false; } }

            public void Authenticate (Action<bool> callback) { callback(false); }

            public void ShowAchievementsUI () { Console.WriteLine("[social] achievements"); }
        }

        public static ISocialPlatform Active { get; set; } = new Platform();

        public static ILocalUser localUser { get { return Active.localUser; } }

        // A new start: no other platform is active.
        internal static void Reset () { Active = new Platform(); }
    }

    // A real HTTP GET. Where the stats server setting is given, it takes the place of the scheme and host of
    // the address that the game names.
    public class WWW {
        static readonly HttpClient client = new HttpClient { Timeout = TimeSpan.FromSeconds(10) };
        readonly Task<HttpResponseMessage> request;
        string body;

        public static string serverBaseUrl { get; set; }

        public WWW (string url) {
            url = Redirect(url);
            request = client.GetAsync(url);
        }

        static string Redirect (string url) {
            if(string.IsNullOrEmpty(serverBaseUrl)) {
                return url;
            }
            Uri uri = new Uri(url);
            return serverBaseUrl.TrimEnd('/') + uri.PathAndQuery;
        }

        public bool isDone { get { return request.IsCompleted; } }

        public string error {
            get {
                if(!request.IsCompleted) {
                    return null;
                }
                if(request.IsFaulted || request.IsCanceled) {
                    return request.Exception?.GetBaseException().Message ?? "canceled";
                }
                return request.Result.IsSuccessStatusCode ? null : ((int) request.Result.StatusCode) + " " + request.Result.ReasonPhrase;
            }
        }

        public string text {
            get {
                if(body == null && request.IsCompletedSuccessfully) {
                    body = request.Result.Content.ReadAsStringAsync().Result;
                }
                return body ?? "";
            }
        }

        public static string EscapeURL (string s) { return Uri.EscapeDataString(s ?? ""); }
    }
}

namespace UnityEngine.SocialPlatforms {
    public interface ILocalUser {
        bool authenticated { get; }

        void Authenticate (System.Action<bool> callback);
    }

    public interface ISocialPlatform {
        ILocalUser localUser { get; }

        void ShowAchievementsUI ();
    }
}
