/*
 * Serializable level-pack data: a name, ambience and color as ints, and a bonus flag.
 */
using UnityEngine;

[System.Serializable]
public struct LevelPack {
	public string name;
	public int ambience;
	public int color;
	public bool bonus;
}
