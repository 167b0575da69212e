/*
 * Holds achievement definitions as a Unity asset and reports completion to Steam. Complete sets
 * the achievement by its Steam name and stores stats only when Steam is initialised and running.
 * Otherwise it just logs the Google Play field name.
 */
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using Steamworks;

public class Achievements : ScriptableObject {
  [Serializable]
  public class Achievement : ISerializationCallbackReceiver {
    [SerializeField] public string iTunesId;
    [SerializeField] public string googlePlayFieldName;
    [SerializeField] public string steamName;

    /// <summary>
    /// The Steam name is the identifier passed to SteamUserStats and printed in the logs.
    /// </summary>
    public string id { get { return steamName; } }

    public void OnBeforeSerialize() {
    }

    public void OnAfterDeserialize() {
    }
  }

  public Achievement completedAllPacks;
  public Achievement completedFinalLevelSecretSolution;
  public Achievement[] completedPack;

  private const float revealed = 0;
  private const float complete = 100;

  public void Complete(Achievement achievement) {
    if (IsSupportedAndActive()) {
      if (SteamUserStats.SetAchievement(achievement.id)) {
        // StoreStats runs only after SetAchievement succeeds.
        SteamUserStats.StoreStats();
        LogAchievementSuccess(achievement, true);
      } else {
        LogAchievementSuccess(achievement, false);
      }
    } else {
      Debug.Log(string.Format("Completed achievement {0}", achievement.googlePlayFieldName));
    }
  }

  private void LogAchievementSuccess(Achievement achievement, bool success) {
    if (success) {
      Debug.Log(string.Format("Successfully reported achievement {0} as complete", achievement.id));
    } else {
      Debug.Log(string.Format("Failed to report achievement {0} as complete", achievement.id));
    }
  }

  public bool IsSupported() {
    // Both the SteamManager wrapper and the Steam client itself must be up.
    return SteamManager.Initialized && SteamAPI.IsSteamRunning();
  }

  public bool IsSupportedAndActive() {
    if (!IsSupported()) {
      return false;
    }

    return true;
  }
}
