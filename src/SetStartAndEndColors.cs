/*
 * Each frame, copies the colors of a ConnectionLine's start and end graphics onto the left and
 * right ends of its dashed and solid lines. Alpha comes from each graphic's parent CanvasGroup, or
 * is zero when the graphic is inactive. References are cached in OnEnable, so changing line.start
 * or line.end takes effect after a re-enable.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(ConnectionLine))]
public class SetStartAndEndColors : MonoBehaviour
{
    // Setup
    ConnectionLine line;
    Graphic startGraphic;
    Graphic endGraphic;
    CanvasGroup startGroup;
    CanvasGroup endGroup;

    void OnEnable()
    {
        line = GetComponent<ConnectionLine>();
        // If start has no Graphic, this stays null and Update leaves that end alone.
        startGraphic = line.start.GetComponent<Graphic>();
        endGraphic = line.end.GetComponent<Graphic>();
        startGroup = line.start.GetComponentInParent<CanvasGroup>();
        endGroup = line.end.GetComponentInParent<CanvasGroup>();
    }

    // Updating
    void Update()
    {
        if (startGraphic != null)
        {
            Color startColor = GetColor(startGraphic, startGroup);
            // Only the dashed line is compared, because both lines always receive the same color
            // together.
            if (line.dashedLine.leftColor != startColor)
            {
                line.dashedLine.leftColor = line.solidLine.leftColor = startColor;
                line.dashedLine.UpdateGeometry();
                line.solidLine.UpdateGeometry();
            }
        }
        if (endGraphic != null)
        {
            Color endColor = GetColor(endGraphic, endGroup);
            if (line.dashedLine.rightColor != endColor)
            {
                line.dashedLine.rightColor = line.solidLine.rightColor = endColor;
                line.dashedLine.UpdateGeometry();
                line.solidLine.UpdateGeometry();
            }
        }
    }

    // Getting color
    Color GetColor(Graphic graphic, CanvasGroup group)
    {
        Color color = graphic.color;
        // The group's alpha replaces the graphic's own alpha rather than multiplying it. For
        // example, a graphic alpha of 0.5 under a group alpha of 1 gives 1.
        if (graphic.IsActive() == false)
        {
            color.a = 0f;
        }
        else
        {
            color.a = group.alpha;
        }
        return color;
    }
}
