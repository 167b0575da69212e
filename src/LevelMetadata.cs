/*
 * One level's entry in the database. The constructor sets ambience and color to -1, which means
 * the pack's values are used.
 */
using System;
using UnityEngine;

[Serializable]
public struct LevelMetadata
{
    public string filename;
    public string guid;
    public string label;
    public int pack;
    public int ambience;
    public int color;
    public bool enabled;

    public LevelMetadata(string guid)
    {
        this = new LevelMetadata();
        this.guid = guid;
        ambience = -1;
        color = -1;
        enabled = true;
    }
}
