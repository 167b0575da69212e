/*
 * Directed link between two level indices, serializable by Unity.
 */
using System;
using UnityEngine;

[Serializable]
public struct LevelConnection
{
    public int from;
    public int to;

    public LevelConnection(int from, int to)
    {
        this.from = from;
        this.to = to;
    }
}
