/*
 * Builds a UI mesh of dashes along the horizontal extent of its rect. The dashes are centred, with
 * equal leftover space at both ends. Colours blend from leftColor to rightColor across the dashed
 * span and are tinted by the Graphic colour. A non-positive gap gives one solid gradient quad. A
 * non-positive length gives no geometry.
 */
using UnityEngine;
using UnityEngine.UI;

public class DashedLine : Graphic
{
    public float length = 10;   // Length of each dash
    public float gap = 5;       // Distance between dashes
    public Color leftColor = Color.white;
    public Color rightColor = Color.white;

    protected override void OnPopulateMesh(VertexHelper vh)
    {
        float xa = 0;
        float ya = 0;
        float xb = 1;
        float yb = 1;

        // The normalised 0..1 corners are shifted by the pivot, then scaled by the rect size. For
        // example, with pivot (0, 0.5) and a 200x3 rect, x runs from 0 to 200 and y from -1.5 to
        // 1.5.
        xa -= rectTransform.pivot.x;
        ya -= rectTransform.pivot.y;
        xb -= rectTransform.pivot.x;
        yb -= rectTransform.pivot.y;

        xa *= rectTransform.rect.width;
        ya *= rectTransform.rect.height;
        xb *= rectTransform.rect.width;
        yb *= rectTransform.rect.height;

        Vector2 bottomLeft = new Vector2(xa, ya);
        Vector2 bottomRight = new Vector2(xb, ya);
        Vector2 topLeft = new Vector2(xa, yb);
        Vector2 topRight = new Vector2(xb, yb);

        // The mesh is cleared before the early return, so a zero length leaves the graphic empty.
        vh.Clear();

        if (length <= 0)
        {
            return;
        }

        UIVertex[] quad = new UIVertex[4];

        if (gap <= 0)
        {
            quad[0].position = bottomLeft;
            quad[1].position = topLeft;
            quad[2].position = topRight;
            quad[3].position = bottomRight;
            quad[0].color = leftColor * color;
            quad[1].color = leftColor * color;
            quad[2].color = rightColor * color;
            quad[3].color = rightColor * color;
            vh.AddUIVertexQuad(quad);
            return;
        }

        float dashGapLength = gap + length;
        float totalLength = Vector2.Distance(bottomLeft, bottomRight);
        // At least two dashes are drawn, even when the rect is shorter than two dash-plus-gap
        // units.
        int numDashes = Mathf.Max(2, Mathf.FloorToInt(totalLength / dashGapLength));
        // This is half the unused length, used to centre the dashes. For example, with a total of
        // 200, a length of 10 and a gap of 5, 13 dashes fit, and the overflow is (200 - 195 + 5) /
        // 2 = 5.
        float overflow = (totalLength - numDashes * dashGapLength + gap) / 2;

        // This is the span from the first dash start to the last dash end. In the example it is
        // 190, covering 13 dashes and 12 gaps.
        float actualDistanceRemaining = totalLength - overflow * 2;

        Vector2 currentBottomLeft = Vector2.MoveTowards(bottomLeft, bottomRight, overflow);
        Vector2 currentBottomRight = Vector2.MoveTowards(currentBottomLeft, bottomRight, length);
        Vector2 currentTopLeft = Vector2.MoveTowards(topLeft, topRight, overflow);
        Vector2 currentTopRight = Vector2.MoveTowards(currentTopLeft, topRight, length);

        // The step is one dash plus one gap along the line direction, moving all four corners
        // together.
        Vector2 step = currentBottomRight - currentBottomLeft;
        step.Normalize();
        step = step * dashGapLength;

        for (int i = 0; i < numDashes; i++)
        {
            quad[0].position = currentBottomLeft;
            quad[1].position = currentTopLeft;
            quad[2].position = currentTopRight;
            quad[3].position = currentBottomRight;

            // These fractions of the dashed span place the gradient. In the example, the last dash
            // ends at (12 × 15 + 10) / 190 = 1.
            float startPercent = i * (length + gap) / actualDistanceRemaining;
            float endPercent = (i * (length + gap) + length) / actualDistanceRemaining;

            Color leftFactor = Color.Lerp(leftColor, rightColor, startPercent) * color;
            Color rightFactor = Color.Lerp(leftColor, rightColor, endPercent) * color;

            quad[0].color = leftFactor;
            quad[1].color = leftFactor;
            quad[2].color = rightFactor;
            quad[3].color = rightFactor;

            vh.AddUIVertexQuad(quad);

            currentBottomLeft = currentBottomLeft + step;
            currentBottomRight = currentBottomRight + step;
            currentTopLeft = currentTopLeft + step;
            currentTopRight = currentTopRight + step;
        }
    }

    /// <summary>
    /// This makes the protected base rebuild callable from other scripts, so the mesh can be
    /// regenerated immediately.
    /// </summary>
    public void UpdateGeometry()
    {
        base.UpdateGeometry();
    }
}
