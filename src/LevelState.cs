/*
 * Saved progress for one level: an id, a last-modified time and the placed tracks. The DateTime is
 * stored through modifiedEncoded, converted with ToBinary before serialization and restored
 * afterwards.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class LevelState : ISerializationCallbackReceiver
{
    public long id;
    public DateTime modified;
    public List<SavedTrack> tracks;

    [SerializeField]
    private long modifiedEncoded;

    public LevelState()
    {
        tracks = new List<SavedTrack>();
    }

    public void OnBeforeSerialize()
    {
        modifiedEncoded = modified.ToBinary();
    }

    public void OnAfterDeserialize()
    {
        modified = DateTime.FromBinary(modifiedEncoded);
    }
}
