/*
 * Holds the open profile's game progress: completed, secondary and secret levels, final-level
 * stages, saved level states and button flags. Its storage is rebuilt whenever Profiles raises
 * onChange and points at a folder named after the profile id, so a profile must be opened before
 * Load or Save. Load also folds in per-level save files from an older levels folder and then
 * deletes that folder. Completing a level records it, sets the just-completed marker and awards
 * pack achievements. A coroutine started on Load, unless one is already waiting, rechecks those
 * achievements once the achievement service is active.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.Events;

public class Progress : MonoBehaviour
{
    [Serializable]
    class Persistence : FilePersistence<GameState>
    {
        public Persistence(string directory, string filename) : base(directory, filename)
        {
        }
    }

    private bool loaded;
    private GameState state;
    private Persistence persistence;
    /// <summary>
    /// Level index completed most recently, or -1 once ShowedCompletedLevel has cleared it;
    /// justCompletedType records which exit was used.
    /// </summary>
    private int justCompleted;
    private bool justCompletedSecret;
    private DoorExitType justCompletedType;
    private Config config;
    private Logger logger;
    private Profiles profiles;
    private ISavedGameClient savedGameClient;
    /// <summary>
    /// Non-null while the achievement coroutine runs, so repeated Load calls start it only once.
    /// </summary>
    private Coroutine checkAchievements;

    public Achievements achievements;
    public LevelDatabase levels;
    public UnityEvent onChange;

    public GameState State
    {
        get { return state; }
    }

    public int LastPlayed
    {
        get { return state.lastPlayed; }
    }

    public int JustCompleted
    {
        get { return justCompleted; }
    }

    public DoorExitType JustCompletedType
    {
        get { return justCompletedType; }
    }

    public bool JustCompletedSecret
    {
        get { return justCompletedSecret; }
    }

    public bool UnlockAllLevels
    {
        get { return state.unlockAllLevels; }
        set
        {
            state.unlockAllLevels = value;
            onChange.Invoke();
        }
    }

    public float LevelSelectScale
    {
        get { return state.levelSelectScale; }
        set { state.levelSelectScale = value; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelFirstConditionMet
    {
        get { return state.finalLevelFirstConditionMet; }
        set { state.finalLevelFirstConditionMet = value; }
    }

    public FinalLevel.SecretObstacleRaiseCondition FinalLevelSecondConditionMet
    {
        get { return state.finalLevelSecondConditionMet; }
        set { state.finalLevelSecondConditionMet = value; }
    }

    public bool Loaded
    {
        get { return loaded; }
    }

    public ISavedGameClient SavedGameClient
    {
        get { return savedGameClient; }
        set { savedGameClient = value; }
    }

    private void Awake()
    {
        loaded = false;
        config = GetComponent<Config>();
        logger = GetComponent<Logger>();
        profiles = GetComponent<Profiles>();

        justCompleted = -1;
    }

    private void OnEnable()
    {
        profiles.onChange.AddListener(OnProfileChange);
    }

    private void OnDisable()
    {
        profiles.onChange.RemoveListener(OnProfileChange);
    }

    /// <summary>
    /// Progress is not reloaded here, so callers still need Load after opening a profile.
    /// </summary>
    private void OnProfileChange()
    {
        if (profiles.Current != null)
        {
            persistence = new Persistence(Path.Combine(Application.persistentDataPath, profiles.Current.id),
                "progress");
        }
        else
        {
            persistence = null;
        }
    }

    /// <summary>
    /// Counts primary completions over enabled levels; for example, 12 done out of 40 gives
    /// "12/40". Secondary completions are not counted.
    /// </summary>
    public string GetSaveDescription()
    {
        int completed = state.completedLevels.Count;
        int total = levels.CountEnabledLevels();

        return string.Format("{0}/{1}", completed, total);
    }

    /// <summary>
    /// Writes progress first, then copies the summary and time onto the current profile and saves
    /// the profile list, so the profile menu matches this save.
    /// </summary>
    public void Save()
    {
        if (persistence == null)
        {
            Debug.LogError("Tried to save progress before opening a profile");
            return;
        }

        state.modified = DateTime.UtcNow;
        persistence.Save(state);

        if (config.CloudSave)
        {
            OpenCloudSave(OnCloudSaveOpenedToCommit);
        }

        profiles.Current.description = GetSaveDescription();
        profiles.Current.modified = DateTime.UtcNow;
        profiles.Save();
    }

    public void Load()
    {
        if (persistence == null)
        {
            Debug.LogError("Tried to load progress before opening a profile");
            return;
        }

        // Import fills in lists missing from older files before the merge below reads
        // savedLevelHashes.
        Import(persistence.Load());

        // Older saves kept each level in its own file, named by hash, under levels. Each hash
        // listed in savedLevelHashes is merged into levelStates unless the stored copy is at least
        // as new or its id is ignored. Everything is then saved and the folder removed, so this
        // runs only once.
        string savesDirectory = Path.Combine(Path.Combine(Application.persistentDataPath, profiles.Current.id), "levels");
        if (Directory.Exists(savesDirectory))
        {
            foreach (string hash in state.savedLevelHashes)
            {
                FilePersistence<LevelState> p = new FilePersistence<LevelState>(savesDirectory, hash);
                LevelState levelState = p.Load();
                if (levelState == null)
                {
                    continue;
                }

                state.MergeInLevelState(hash, levelState);
            }

            Save();
            Directory.Delete(savesDirectory, true);
        }

        if (config.CloudSave)
        {
            OpenCloudSave(OnCloudSaveOpenedToRead);
        }

        logger.Load();

        loaded = true;

        if (checkAchievements == null)
        {
            checkAchievements = StartCoroutine(CheckAchievements());
        }
    }

    /// <summary>
    /// Opens the profile's saved game, named by the profile's id, where the user is signed in.
    /// </summary>
    private void OpenCloudSave(Action<SavedGameRequestStatus, ISavedGameMetadata> opened)
    {
        if (savedGameClient != null && Social.localUser.authenticated)
        {
            savedGameClient.OpenWithAutomaticConflictResolution(profiles.Current.id, DataSource.ReadCacheOrNetwork,
                ConflictResolutionStrategy.UseLongestPlaytime, opened);
        }
    }

    private void OnCloudSaveOpenedToRead(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            savedGameClient.ReadBinaryData(metadata, OnCloudSaveRead);
        }
    }

    /// <summary>
    /// An empty saved game is one never committed. MergeIn leaves the result in state, which is
    /// then saved and committed back.
    /// </summary>
    private void OnCloudSaveRead(SavedGameRequestStatus status, byte[] data)
    {
        if (status != SavedGameRequestStatus.Success)
        {
            return;
        }

        GameState cloudState = null;
        if (data.Length > 0)
        {
            cloudState = JsonUtility.FromJson<GameState>(Encoding.UTF8.GetString(data));
        }

        state.MergeIn(cloudState);
        Save();
    }

    private void OnCloudSaveOpenedToCommit(SavedGameRequestStatus status, ISavedGameMetadata metadata)
    {
        if (status == SavedGameRequestStatus.Success)
        {
            savedGameClient.CommitUpdate(metadata, new SavedGameMetadataUpdate(),
                Encoding.UTF8.GetBytes(JsonUtility.ToJson(state)), delegate { });
        }
    }

    /// <summary>
    /// Upgrades state loaded from older files. Missing secondary and hash lists become empty, and a
    /// missing attempted list is rebuilt from completed levels plus secondary completions not
    /// already in it; for example, completed [1,2] with secondary [2,5] gives attempted [1,2,5].
    /// </summary>
    private void Import(GameState gameState)
    {
        state = gameState;
        if (state == null)
        {
            Reset();
            return;
        }

        if (state.completedSecondaryLevels == null)
        {
            state.completedSecondaryLevels = new List<int>();
        }

        if (state.attemptedLevels == null)
        {
            state.attemptedLevels = new List<int>();
            foreach (int completedLevel in state.completedLevels)
            {
                state.attemptedLevels.Add(completedLevel);
            }

            foreach (int completedSecondaryLevel in state.completedSecondaryLevels)
            {
                if (!state.completedLevels.Contains(completedSecondaryLevel))
                {
                    state.attemptedLevels.Add(completedSecondaryLevel);
                }
            }
        }

        if (state.savedLevelHashes == null)
        {
            state.savedLevelHashes = new List<string>();
        }
    }

    private void Reset()
    {
        // A fresh state gets a time-based id, which merging uses to tell copies apart.
        state = new GameState();
        state.id = GameState.GenerateId();
    }

    /// <summary>
    /// Wipes this profile's progress but adds the old id and every id merged into it to ignored.
    /// GameState.MergeIn then rejects those copies instead of restoring the cleared progress. The
    /// new state carries that ignored list, the profile is marked fresh, and progress and profiles
    /// are both saved.
    /// </summary>
    public void Clear()
    {
        if (profiles.Count > 1)
        {
            // The title screen won't show all profiles if we don't do this.
            TitleScreen.forceMultipleSlots = true;
        }

        string savesDirectory = Path.Combine(Path.Combine(Application.persistentDataPath, profiles.Current.id), "levels");
        if (Directory.Exists(savesDirectory))
        {
            Directory.Delete(savesDirectory, true);
        }

        List<long> ignored = state.ignored;
        ignored.Add(state.id);
        foreach (long mergedProgressId in state.merged)
        {
            ignored.Add(mergedProgressId);
        }

        Reset();
        state.ignored = ignored;

        profiles.Current.fresh = true;
        Save();
        logger.Reset();
    }

    public bool IsCompleted(int level)
    {
        return state.completedLevels.IndexOf(level) != -1;
    }

    /// <summary>
    /// Logs every completion, even repeats, but only the first one adds the level, sets the marker
    /// and checks achievements, and the return value says whether it was new. The all-packs check
    /// runs only when this level's pack was just found complete.
    /// </summary>
    public bool Complete(int level, string solution = null)
    {
        logger.LevelCompleted(level, solution);

        if (!IsCompleted(level))
        {
            state.completedLevels.Add(level);
            justCompleted = level;
            justCompletedType = DoorExitType.Primary;

            if (level < levels.Metadata.Count)
            {
                if (CheckCompletedPackAchievement(levels.Metadata[level].pack))
                {
                    CheckCompletedAllPacksAchievement();
                }
            }

            return true;
        }

        return false;
    }

    /// <summary>
    /// Disabled levels are skipped; an enabled level passes if either its primary or its secondary
    /// exit is done.
    /// </summary>
    public bool IsEveryLevelCompletedOrSecondaryCompleted()
    {
        for (int i = 0; i < levels.Metadata.Count; ++i)
        {
            if (!levels.Metadata[i].enabled)
            {
                continue;
            }

            if (!IsCompleted(i) && !IsSecondaryCompleted(i))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Adds both lists, so a level finished by both exits counts twice.
    /// </summary>
    public int GetCompletedLevelCount()
    {
        return state.completedLevels.Count + state.completedSecondaryLevels.Count;
    }

    /// <summary>
    /// Polls once a second until achievements are supported and active, then awards every finished
    /// pack and the all-packs achievement, which covers progress earned while the service was
    /// unavailable.
    /// </summary>
    IEnumerator CheckAchievements()
    {
        while (!achievements.IsSupportedAndActive())
        {
            yield return new WaitForSeconds(1);
        }

        if (persistence == null || state == null)
        {
            checkAchievements = null;
            yield break;
        }

        for (int p = 0; p < levels.Packs.Count; ++p)
        {
            CheckCompletedPackAchievement(p);
        }

        CheckCompletedAllPacksAchievement();

        checkAchievements = null;
    }

    /// <summary>
    /// Returns true only when the pack has at least one enabled level and every one of them is
    /// primary-completed. An out-of-range pack logs an error and returns false; a pack with no
    /// achievement entry logs an error but still returns true.
    /// </summary>
    private bool CheckCompletedPackAchievement(int pack)
    {
        if (pack >= levels.Packs.Count)
        {
            Debug.LogError(string.Format("Pack index too high: {0}", pack));
            return false;
        }

        bool foundEnabledLevel = false;

        for (int i = 0; i < levels.Metadata.Count; ++i)
        {
            LevelMetadata m = levels.Metadata[i];
            if (!m.enabled)
            {
                continue;
            }

            if (m.pack == pack)
            {
                if (!IsCompleted(i))
                {
                    return false;
                }

                foundEnabledLevel = true;
            }
        }

        if (!foundEnabledLevel)
        {
            return false;
        }

        if (pack < achievements.completedPack.Length)
        {
            achievements.Complete(achievements.completedPack[pack]);
        }
        else
        {
            Debug.LogError(string.Format("No achievement for completing pack {0}", pack));
        }

        return true;
    }

    /// <summary>
    /// Only primary completions count. With no enabled levels nothing is found missing, and the
    /// achievement is awarded.
    /// </summary>
    private bool CheckCompletedAllPacksAchievement()
    {
        for (int i = 0; i < levels.Metadata.Count; ++i)
        {
            if (!levels.Metadata[i].enabled)
            {
                continue;
            }

            if (!IsCompleted(i))
            {
                return false;
            }
        }

        achievements.Complete(achievements.completedAllPacks);

        return true;
    }

    public bool IsSecondaryCompleted(int level)
    {
        return state.completedSecondaryLevels.IndexOf(level) != -1;
    }

    /// <summary>
    /// Same pattern as Complete for the secondary exit, but without achievement checks.
    /// </summary>
    public bool SecondaryComplete(int level, string solution = null)
    {
        logger.LevelCompletedSecondary(level, solution);

        if (!IsSecondaryCompleted(level))
        {
            state.completedSecondaryLevels.Add(level);
            justCompleted = level;
            justCompletedType = DoorExitType.Secondary;
            return true;
        }

        return false;
    }

    public bool IsSecretCompleted(int level)
    {
        return state.completedSecrets.IndexOf(level) != -1;
    }

    /// <summary>
    /// Sets its own flag instead of justCompleted, so a secret and a level completion can both be
    /// pending until ShowedCompletedLevel.
    /// </summary>
    public bool SecretComplete(int level)
    {
        logger.LevelCompletedSecret(level);

        if (!IsSecretCompleted(level))
        {
            state.completedSecrets.Add(level);
            justCompletedSecret = true;
            return true;
        }

        return false;
    }

    public bool HasShownSecret(int level)
    {
        return state.secretsShown.Contains(level);
    }

    /// <summary>
    /// Skips duplicates, so secretsShown holds each level once.
    /// </summary>
    public void ShowedSecret(int level)
    {
        if (HasShownSecret(level))
        {
            return;
        }

        state.secretsShown.Add(level);
    }

    /// <summary>
    /// True when every listed index is a completed secret; an empty list gives true.
    /// </summary>
    private bool AllLevelsSecretComplete(List<int> indices)
    {
        foreach (int index in indices)
        {
            if (!state.completedSecrets.Contains(index))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Unlocking depends only on the first-stage secret levels and not on finalLevelStage, so it
    /// can be true while the intro is still pending.
    /// </summary>
    public bool HasUnlockedFinalLevelTwoMonoliths()
    {
        return AllLevelsSecretComplete(levels.FirstStageSecretSolutionLevelIndices);
    }

    public bool HasShownIntroForFinalLevelTwoMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.TwoMonoliths;
    }

    public bool ShouldIntroFinalLevelTwoMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.Normal;
    }

    /// <summary>
    /// The final level moves through Normal, TwoMonoliths, CompletedTwoMonoliths, FourMonoliths and
    /// CompletedFourMonoliths. Each setter here and below advances only from the stage just before
    /// its own, so a call out of order does nothing.
    /// </summary>
    public void ShowedIntroForFinalLevelTwoMonoliths()
    {
        if (!ShouldIntroFinalLevelTwoMonoliths())
        {
            return;
        }

        state.finalLevelStage = GameState.FinalLevelStage.TwoMonoliths;
    }

    public bool HasUnlockedFinalLevelFourMonoliths()
    {
        return AllLevelsSecretComplete(levels.SecondStageSecretSolutionLevelIndices);
    }

    public bool HasShownIntroForFinalLevelFourMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.FourMonoliths;
    }

    public bool ShouldIntroFinalLevelFourMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public void ShowedIntroForFinalLevelFourMonoliths()
    {
        if (!ShouldIntroFinalLevelFourMonoliths())
        {
            return;
        }

        state.finalLevelStage = GameState.FinalLevelStage.FourMonoliths;
    }

    public bool HasCompletedFinalLevelWithTwoMonoliths()
    {
        return state.finalLevelStage >= GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public void CompletedFinalLevelWithTwoMonoliths()
    {
        if (state.finalLevelStage != GameState.FinalLevelStage.TwoMonoliths)
        {
            return;
        }

        state.finalLevelStage = GameState.FinalLevelStage.CompletedTwoMonoliths;
    }

    public bool HasCompletedFinalLevelWithFourMonoliths()
    {
        return state.finalLevelStage == GameState.FinalLevelStage.CompletedFourMonoliths;
    }

    /// <summary>
    /// The secret-solution achievement is awarded only on this single forward step.
    /// </summary>
    public void CompletedFinalLevelWithFourMonoliths()
    {
        if (state.finalLevelStage != GameState.FinalLevelStage.FourMonoliths)
        {
            return;
        }

        state.finalLevelStage = GameState.FinalLevelStage.CompletedFourMonoliths;
        achievements.Complete(achievements.completedFinalLevelSecretSolution);
    }

    public bool IsPlaying()
    {
        return state.playing;
    }

    /// <summary>
    /// Records the level as last played, logs it only on its first attempt, and clears the
    /// profile's fresh flag so the profile counts in Profiles.Count.
    /// </summary>
    public void Playing(int level)
    {
        state.lastPlayed = level;
        state.playing = true;
        if (!state.attemptedLevels.Contains(level))
        {
            state.attemptedLevels.Add(level);
            logger.LevelOpened(level);
        }

        profiles.Current.fresh = false;
    }

    public void LevelSelect()
    {
        state.playing = false;
        profiles.Current.fresh = false;
    }

    /// <summary>
    /// Clears both markers so later screens see no pending completion.
    /// </summary>
    public void ShowedCompletedLevel()
    {
        justCompleted = -1;
        justCompletedSecret = false;
    }

    public bool HasPressedEditButton()
    {
        return state.hasPressedEditButton;
    }

    public void PressedEditButton()
    {
        state.hasPressedEditButton = true;
    }

    public bool HasPressedResetButton()
    {
        return state.hasPressedResetButton;
    }

    public void PressedResetButton()
    {
        state.hasPressedResetButton = true;
    }

    public LevelState GetLevel(string hash)
    {
        if (!state.levelStates.ContainsKey(hash))
        {
            return null;
        }

        return state.levelStates[hash];
    }

    /// <summary>
    /// Stores or replaces the state for this hash and records the hash once in savedLevelHashes.
    /// </summary>
    public void SetLevel(string hash, LevelState levelState)
    {
        state.levelStates[hash] = levelState;

        if (state.savedLevelHashes.IndexOf(hash) == -1)
        {
            state.savedLevelHashes.Add(hash);
        }
    }

    /// <summary>
    /// Removes the stored state but leaves its hash in savedLevelHashes.
    /// </summary>
    public void DeleteLevel(string hash)
    {
        if (!state.levelStates.ContainsKey(hash))
        {
            return;
        }

        state.levelStates.Remove(hash);
    }

    public List<GameState.FinalTrainCarriageState> GetFinalTrain()
    {
        return state.finalTrain;
    }

    /// <summary>
    /// Stores the caller's list itself, so later changes to that list alter saved progress.
    /// </summary>
    public void SetFinalTrain(List<GameState.FinalTrainCarriageState> finalTrain)
    {
        state.finalTrain = finalTrain;
    }
}
