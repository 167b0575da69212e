// Stand-in for Steamworks.NET and its SteamManager script. No Steam client stands behind it: whether Steam
// runs is a setting (off by default), and while it runs, what the game hands over is printed.
using System;

namespace Steamworks {
    public static class SteamAPI {
        // The setting: whether a Steam client is up.
        public static bool running;

        public static bool IsSteamRunning () { return running; }
    }

    public static class SteamUserStats {
        public static bool SetAchievement (string pchName) {
            Console.WriteLine("[steam] SetAchievement " + pchName);
            return SteamAPI.running;
        }

        public static bool StoreStats () {
            Console.WriteLine("[steam] StoreStats");
            return SteamAPI.running;
        }
    }

    public static class SteamFriends {
        public static void ActivateGameOverlay (string pchDialog) { Console.WriteLine("[steam] ActivateGameOverlay " + pchDialog); }
    }
}

public class SteamManager : UnityEngine.MonoBehaviour {
    public static bool Initialized { get { return Steamworks.SteamAPI.running; } }
}
