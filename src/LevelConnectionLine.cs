/*
 * Colors a level-to-level connection line using the level database. SetColor picks either one flat
 * inter-pack color or a gradient between the two icons' level colors, then UpdateFades makes
 * either end transparent. The dashed and solid lines inherited from ConnectionLine are recolored
 * together and must rebuild their geometry after each change.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LevelConnectionLine : ConnectionLine
{
    [HideInInspector] public LevelDatabase levels;

    public LevelIcon from;
    public LevelIcon to;

    public Color interPackColor;  // differing colors, otherwise set by the links' colors

    // Edits alphas of edge colors and tells lines to update vertex buffers
    public bool FadeLeft
    {
        get { return fadeLeft; }
        set
        {
            fadeLeft = value;
            UpdateFades();
        }
    }
    public bool FadeRight
    {
        get { return fadeRight; }
        set
        {
            fadeRight = value;
            UpdateFades();
        }
    }
    private bool fadeLeft;
    private bool fadeRight;

    /// <summary>
    /// Fading an end also repaints the whole dashed line in the opposite icon's color. If both ends
    /// fade, the from color wins because it is assigned last. The solid line keeps its hue and only
    /// loses alpha.
    /// </summary>
    private void UpdateFades()
    {
        if (fadeLeft)
            dashedLine.leftColor = dashedLine.rightColor = GetIconColor(to);
        if (fadeRight)
            dashedLine.leftColor = dashedLine.rightColor = GetIconColor(from);

        dashedLine.leftColor.a = fadeLeft ? 0 : 1;
        solidLine.leftColor.a = fadeLeft ? 0 : 1;

        dashedLine.rightColor.a = fadeRight ? 0 : 1;
        solidLine.rightColor.a = fadeRight ? 0 : 1;

        dashedLine.UpdateGeometry();
        solidLine.UpdateGeometry();
    }

    public void SetColor()
    {
        int fromPack = GetIconPack(from), toPack = GetIconPack(to);
        // The flat interPackColor is used when the from side has pack -1 (a missing icon or an
        // out-of-range index), or when the packs differ, which includes a -1 on the to side.
        if (fromPack == -1 || fromPack != toPack)
            dashedLine.leftColor = dashedLine.rightColor = solidLine.leftColor = solidLine.rightColor = interPackColor;
        else
        {
            dashedLine.leftColor = solidLine.leftColor = GetIconColor(from);
            dashedLine.rightColor = solidLine.rightColor = GetIconColor(to);
        }

        dashedLine.color = solidLine.color = Color.white;
        UpdateFades();
    }

    private int GetIconPack(LevelIcon icon)
    {
        if (icon == null)
            return -1;

        if (icon.index < 0 || icon.index >= levels.Metadata.Count)
            return -1;

        return levels.Metadata[icon.index].pack;
    }

    /// <summary>
    /// Needs a non-null icon with a valid index. A level color of -1 falls back to its pack's
    /// color.
    /// </summary>
    private Color GetIconColor(LevelIcon icon)
    {
        var metadata = levels.Metadata[icon.index];

        int colorId = metadata.color;
        if (colorId == -1)
        {
            var pack = levels.Packs[metadata.pack];
            colorId = pack.color;
        }

        var color = levels.Colors[colorId];
        var tint = color.value;
        if (!icon.button.enabled)
            tint *= icon.disabledTint;
        return tint;
    }
}
