/*
 * One placed track piece: its type, direction and integer position, serializable into a level's
 * saved state.
 */
using System;
using UnityEngine;

[Serializable]
public struct SavedTrack
{
    public TrackType type;
    public Vector2i direction;
    public Vector2i position;

    public SavedTrack(TrackType type, Vector2i direction, Vector2i position)
    {
        this.type = type;
        this.direction = direction;
        this.position = position;
    }
}
