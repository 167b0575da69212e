/*
 * Stores all level metadata, packs, colors and directed connections as a Unity asset. Resolves
 * each level's color and ambience, falling back to its pack when the level leaves them at -1.
 * Connect and Disconnect keep each (from, to) pair unique when connections are edited through
 * them.
 */
using System.Collections.Generic;
using UnityEngine;

public class LevelDatabase : ScriptableObject
{
    [SerializeField]
    private int first, final;

    [SerializeField]
    private List<int> firstStageSecretSolutionLevelIndices, secondStageSecretSolutionLevelIndices;

    [SerializeField]
    private List<LevelMetadata> metadata = new List<LevelMetadata>();

    [SerializeField]
    private List<LevelConnection> connections = new List<LevelConnection>();

    [SerializeField]
    private List<LevelPack> packs = new List<LevelPack>();

    [SerializeField]
    private List<LevelPackColor> colors = new List<LevelPackColor>();

    public int First
    {
        get { return first; }
        // Values at or beyond Metadata.Count are ignored, so fill Metadata before assigning First
        // or Final.
        set
        {
            if (value < metadata.Count)
                first = value;
        }
    }
    public int Final
    {
        get { return final; }
        set
        {
            if (value < metadata.Count)
                final = value;
        }
    }

    public List<int> FirstStageSecretSolutionLevelIndices { get { return firstStageSecretSolutionLevelIndices; } }
    public List<int> SecondStageSecretSolutionLevelIndices { get { return secondStageSecretSolutionLevelIndices; } }
    /// <summary>
    /// Replacing the list does not recheck First or Final.
    /// </summary>
    public List<LevelMetadata> Metadata { get { return metadata; } set { metadata = value; } }
    public List<LevelConnection> Connections { get { return connections; } }
    public List<LevelPack> Packs { get { return packs; } }
    public List<LevelPackColor> Colors { get { return colors; } }

    /// <summary>
    /// Order matters: (2, 5) and (5, 2) are separate connections.
    /// </summary>
    public void Connect(int from, int to)
    {
        if (!IsConnected(from, to))
            connections.Add(new LevelConnection(from, to));
    }

    /// <summary>
    /// Removes only the first matching pair and does nothing when none exists.
    /// </summary>
    public void Disconnect(int from, int to)
    {
        for (int i = 0; i < connections.Count; i++)
        {
            var c = connections[i];
            if (c.from == from && c.to == to)
            {
                connections.RemoveAt(i);
                break;
            }
        }
    }

    public bool IsConnected(int from, int to)
    {
        foreach (var c in connections)
            if (c.from == from && c.to == to)
                return true;
        return false;
    }

    public int  CountEnabledLevels()
    {
        int count = 0;
        foreach (var data in metadata)
            if (data.enabled) count++;
        return count;
    }

    public int GetAmbienceIndex(int level, bool allowLevelOverride = true)
    {
        var m = Metadata[level];
        // Passing allowLevelOverride as false forces the pack value. For example, a level with
        // ambience -1 in pack 3 returns Packs[3].ambience.
        if (m.ambience == -1 || !allowLevelOverride)
            return Packs[m.pack].ambience;
        return m.ambience;
    }

    /// <summary>
    /// Uses the same fallback as ambience: a level color of 4 returns Colors[4], while -1 looks up
    /// the pack's color index instead.
    /// </summary>
    public LevelPackColor GetColor(int level, bool allowLevelOverride = true)
    {
        var m = Metadata[level];
        if (m.color == -1 || !allowLevelOverride)
        {
            var pack = Packs[m.pack];
            return Colors[pack.color];
        }
        return Colors[m.color];
    }

    /// <summary>
    /// Uses an exact string match and returns the first index found, or -1 when no level has that
    /// filename.
    /// </summary>
    public int GetIndexByFilename(string filename)
    {
        for (int i = 0; i < metadata.Count; i++)
            if (metadata[i].filename == filename)
                return i;
        return -1;
    }
}
