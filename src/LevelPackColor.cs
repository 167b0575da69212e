/*
 * A serializable set of a pack colour's tint, texture, sprites and three materials.
 */
using UnityEngine;

[System.Serializable]
public struct LevelPackColor {
	public string name;
	public Color value;
	public Texture2D texture;
	public Sprite dome;
	public Sprite[] islands;
	public Material beam;
	public Material monolith;
	public Material platform;
}
