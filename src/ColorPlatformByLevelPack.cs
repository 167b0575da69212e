/*
 * Once at start, looks up the level pack at index, then that pack's colour entry. It assigns that
 * entry's platform material to every listed renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorPlatformByLevelPack : MonoBehaviour
{
    public LevelDatabase levels;
    public Renderer[] renderers;
    public int index;

    private void Start()
    {
        UpdatePlatformColor();
    }

    private void UpdatePlatformColor()
    {
        var pack = levels.Packs[index];
        var color = levels.Colors[pack.color];
        var material = color.platform;
        
        foreach (var renderer in renderers)
        {
            // sharedMaterial assigns the asset itself rather than creating a per-renderer copy.
            renderer.sharedMaterial = material;
        }
    }
}
