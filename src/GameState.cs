/*
 * Serializable record of one profile's progress, with the rules for combining it with another copy
 * of that progress. Unity's serializer cannot store DateTime or Dictionary, so the callbacks
 * flatten modified into a long and levelStates into parallel key and value lists, then rebuild
 * them after loading. MergeIn chooses between ignoring the other copy, replacing local data with
 * it, or merging. A merge unions the lists, takes lastPlayed and unlockAllLevels from the newer
 * copy, keeps the furthest final-level stage and keeps the newer version of each level state.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class GameState : ISerializationCallbackReceiver
{
    public enum MergeResult
    {
        Ignore,
        Replace,
        Merge,
    }

    public enum FinalLevelStage
    {
        Normal,
        TwoMonoliths,
        CompletedTwoMonoliths,
        FourMonoliths,
        CompletedFourMonoliths,
    }

    public enum FinalTrainCarriageState
    {
        Hidden,
        Shown,
        ShownAndSlimed,
    }

    /// <summary>
    /// Time-based id; merging two copies keeps the smaller one.
    /// </summary>
    public long id;
    public DateTime modified;
    /// <summary>
    /// ignored holds ids whose data must never be merged back, filled by Progress.Clear; merged
    /// holds ids absorbed into this one.
    /// </summary>
    public List<long> ignored;
    public List<long> merged;

    public int lastPlayed;
    public List<int> attemptedLevels;
    public List<int> completedLevels;
    public List<int> completedSecondaryLevels;
    public List<int> completedSecrets;
    public List<int> secretsShown;
    public List<string> savedLevelHashes;
    public List<FinalTrainCarriageState> finalTrain;

    public bool playing;
    public bool hasPressedEditButton;
    public bool hasPressedResetButton;
    public FinalLevelStage finalLevelStage;
    public FinalLevel.SecretObstacleRaiseCondition finalLevelFirstConditionMet;
    public FinalLevel.SecretObstacleRaiseCondition finalLevelSecondConditionMet;
    public bool unlockAllLevels;
    public float levelSelectScale;

    public Dictionary<string, LevelState> levelStates;

    [SerializeField] private long modifiedEncoded;
    [SerializeField] private List<string> levelStatesKeys;
    [SerializeField] private List<LevelState> levelStatesValues;

    public GameState()
    {
        ignored = new List<long>();
        merged = new List<long>();

        // -1 means no level has been played yet.
        lastPlayed = -1;
        attemptedLevels = new List<int>();
        completedLevels = new List<int>();
        completedSecondaryLevels = new List<int>();
        completedSecrets = new List<int>();
        secretsShown = new List<int>();
        savedLevelHashes = new List<string>();

        playing = true;
        hasPressedEditButton = false;
        hasPressedResetButton = false;
        finalLevelStage = FinalLevelStage.Normal;
        finalLevelFirstConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
        finalLevelSecondConditionMet = FinalLevel.SecretObstacleRaiseCondition.None;
        unlockAllLevels = false;
        levelSelectScale = 0;

        levelStates = new Dictionary<string, LevelState>();
    }

    public void OnBeforeSerialize()
    {
        modifiedEncoded = modified.ToBinary();

        levelStatesKeys = new List<string>();
        levelStatesValues = new List<LevelState>();
        foreach (KeyValuePair<string, LevelState> kvp in levelStates)
        {
            levelStatesKeys.Add(kvp.Key);
            levelStatesValues.Add(kvp.Value);
        }
    }

    /// <summary>
    /// Pairs keys and values by position and stops at the shorter list; a repeated key would make
    /// Dictionary.Add throw.
    /// </summary>
    public void OnAfterDeserialize()
    {
        modified = DateTime.FromBinary(modifiedEncoded);

        levelStates.Clear();
        for (int i = 0; i != Mathf.Min(levelStatesKeys.Count, levelStatesValues.Count); ++i)
        {
            levelStates.Add(levelStatesKeys[i], levelStatesValues[i]);
        }
    }

    /// <summary>
    /// Order of precedence: a null reference or an ignored reference id gives Ignore, a reference
    /// that lists this id as ignored gives Replace, and anything else gives Merge.
    /// </summary>
    public MergeResult MergeIn(GameState reference)
    {
        if (reference == null)
        {
            Debug.Log("GameState.MergeIn ignored: reference == null");
            return MergeResult.Ignore;
        }

        if (ignored.IndexOf(reference.id) != -1)
        {
            Debug.Log("GameState.MergeIn ignored: reference.id in local ignored list");
            return MergeResult.Ignore;
        }

        if (reference.ignored.IndexOf(id) != -1)
        {
            // This local data was previously deleted or uploaded to a different cloud account.
            // Restart using the progress from the reference.

            id = reference.id;
            // The reference's lists and dictionary are taken as they are, not copied, so both
            // states share them afterwards; playing, finalTrain and modified keep their local
            // values.
            merged = reference.merged;

            lastPlayed = reference.lastPlayed;
            attemptedLevels = reference.attemptedLevels;
            completedLevels = reference.completedLevels;
            completedSecondaryLevels = reference.completedSecondaryLevels;
            completedSecrets = reference.completedSecrets;
            secretsShown = reference.secretsShown;
            savedLevelHashes = reference.savedLevelHashes;
            hasPressedEditButton = reference.hasPressedEditButton;
            hasPressedResetButton = reference.hasPressedResetButton;
            finalLevelStage = reference.finalLevelStage;
            finalLevelFirstConditionMet = reference.finalLevelFirstConditionMet;
            finalLevelSecondConditionMet = reference.finalLevelSecondConditionMet;
            unlockAllLevels = reference.unlockAllLevels;
            levelSelectScale = reference.levelSelectScale;
            levelStates = reference.levelStates;

            // We already didn't ignore the reference in this step, and the local progress will also adopt this
            //when it saves with the new combined ids list in merged. This protects against cascading ignores (A ignored by B ignored by C).
            MergeLists(ignored, reference.ignored);

            Debug.Log("GameState.MergeIn replacing local data: local id in reference ignored list");
            return MergeResult.Replace;
        }

        if (id != reference.id)
        {
            // We will store all merged progresses in one when saving, keeping the oldest id.
            long droppedId = Math.Max(id, reference.id);
            // Example: local id 500 and reference id 300 leave id 300 and add 500 to merged.
            id = Math.Min(id, reference.id);
            if (merged.IndexOf(droppedId) == -1)
            {
                merged.Add(droppedId);
            }
        }

        // Only these two fields follow the newer copy; when the times are equal, the local values
        // stay.
        if (reference.modified > modified)
        {
            lastPlayed = reference.lastPlayed;
            unlockAllLevels = reference.unlockAllLevels;
        }

        // Stages only move forward, so the larger enum value wins.
        finalLevelStage = (finalLevelStage > reference.finalLevelStage) ? finalLevelStage : reference.finalLevelStage;

        MergeLists(merged, reference.merged);
        MergeLists(ignored, reference.ignored);
        MergeLists(attemptedLevels, reference.attemptedLevels);
        MergeLists(completedLevels, reference.completedLevels);
        MergeLists(completedSecondaryLevels, reference.completedSecondaryLevels);
        MergeLists(completedSecrets, reference.completedSecrets);
        MergeLists(secretsShown, reference.secretsShown);
        MergeLists(savedLevelHashes, reference.savedLevelHashes);

        foreach (string levelStateHash in reference.levelStates.Keys)
        {
            MergeInLevelState(levelStateHash, reference.levelStates[levelStateHash]);
        }

        // A condition already recorded locally is kept; the reference fills it only when the local
        // one is None.
        if (finalLevelFirstConditionMet == FinalLevel.SecretObstacleRaiseCondition.None)
        {
            finalLevelFirstConditionMet = reference.finalLevelFirstConditionMet;
        }

        if (finalLevelSecondConditionMet == FinalLevel.SecretObstacleRaiseCondition.None)
        {
            finalLevelSecondConditionMet = reference.finalLevelSecondConditionMet;
        }

        Debug.Log("GameState.MergeIn merging in data");
        return MergeResult.Merge;
    }

    /// <summary>
    /// Skips a state whose id is in ignored, and keeps the local state when it is at least as new;
    /// otherwise it stores the reference state under the hash.
    /// </summary>
    public void MergeInLevelState(string hash, LevelState referenceLevelState)
    {
        if (ignored.IndexOf(referenceLevelState.id) != -1)
        {
            return;
        }

        if (levelStates.ContainsKey(hash))
        {
            LevelState localLevelState = levelStates[hash];
            if (localLevelState.modified >= referenceLevelState.modified)
            {
                return;
            }
        }

        levelStates[hash] = referenceLevelState;
    }

    /// <summary>
    /// Appends reference items not already in destination and keeps destination's order; a null
    /// list on either side makes it do nothing. Each item is found by linear search.
    /// </summary>
    private static void MergeLists<T>(List<T> destination, List<T> reference)
    {
        if (destination == null || reference == null)
        {
            return;
        }

        foreach (T value in reference)
        {
            if (destination.IndexOf(value) == -1)
            {
                destination.Add(value);
            }
        }
    }

    /// <summary>
    /// Built from the current UTC time, so ids made later compare larger and the merge keeps the
    /// earlier one.
    /// </summary>
    public static long GenerateId()
    {
        return DateTime.UtcNow.ToBinary();
    }
}
