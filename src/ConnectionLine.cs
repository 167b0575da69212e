/*
 * Positions and rotates a line between two RectTransforms, stopping short of each end by a gap.
 * The gaps can be fixed values or worked out from each endpoint's rect. The Dashed flag switches
 * between a dashed child and a solid child line. Layout must be called to refresh the geometry;
 * nothing in this class calls it every frame.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class ConnectionLine : MonoBehaviour
{
    public RectTransform start;
    public RectTransform end;
    public bool autoCalculateDistances;
    public float distanceFromStart = 80.0f;
    public float distanceFromEnd = 80.0f;
    public float lineWidth = 3.0f;
    public DashedLine dashedLine;
    public DashedLine solidLine;

    private bool dashed = false;
    protected RectTransform rectTransform;

    public bool Dashed
    {
        get
        {
            return dashed;
        }
        set
        {
            // The dashed and solid children are mutually exclusive. Exactly one is active after
            // any assignment.
            dashed = value;
            dashedLine.gameObject.SetActive(value);
            solidLine.gameObject.SetActive(!value);
        }
    }

    protected virtual void Start()
    {
        // This resets the flag without toggling the children, so their active state stays as set
        // in the scene until Dashed is assigned.
        dashed = false;
        rectTransform = GetComponent<RectTransform>();
    }

    public void Layout()
    {
        if (start == null || end == null)
        {
            return;
        }

        if (autoCalculateDistances)
        {
            AutoCalculateDistances();
        }

        // Both ends are converted into the parent's space, the same space localPosition uses
        // below.
        var startPoint = transform.parent.InverseTransformPoint(start.position);
        var endPoint = transform.parent.InverseTransformPoint(end.position);
        var radius = (Vector2)(endPoint - startPoint);
        // The length is never shorter than the two gaps combined.
        var distance = Mathf.Max(radius.magnitude, distanceFromStart + distanceFromEnd);
        // Each gap is scaled by its endpoint's x scale. For example, with ends 300 apart, gaps of
        // 80 and scale 1, this is 80 along the line.
        var vectorToStart = (Vector3)(radius * start.localScale.x * distanceFromStart / distance);
        var vectorToEnd = (Vector3)(radius * end.localScale.x * distanceFromEnd / distance);

        // Continuing that example, the width is 300 - 80 - 80 = 140. With the left pivot set next,
        // the line grows from the start gap toward the end.
        rectTransform.sizeDelta = new Vector2(distance - vectorToEnd.magnitude - vectorToStart.magnitude, lineWidth);
        rectTransform.pivot = new Vector2(0, 0.5f);
        rectTransform.localPosition = startPoint + vectorToStart;

        var angle = Mathf.Atan2(radius.y, radius.x) * Mathf.Rad2Deg;
        // The line is rotated to point along the vector from start to end, set as world rotation.
        rectTransform.rotation = Quaternion.Euler(0.0f, 0.0f, angle);
    }

    private void AutoCalculateDistances()
    {
        Vector3 startPoint = transform.parent.InverseTransformPoint(start.position);
        Vector3 endPoint = transform.parent.InverseTransformPoint(end.position);
        distanceFromStart = CalculateDistance(start.rect, endPoint - startPoint);
        distanceFromEnd = CalculateDistance(end.rect, startPoint - endPoint);
    }

    /// <summary>
    /// This gives the distance from a rect's centre along the direction, scaling the unit vector by
    /// the half extents. For a 100x60 rect, a direction of (1,0) gives 50. A 45° direction gives
    /// about (35.4, 21.2), which is about 41.2.
    /// </summary>
    private float CalculateDistance(Rect rect, Vector2 radius)
    {
        Vector2 unitRadius = radius / radius.magnitude;
        Vector2 edgePoint = new Vector2(unitRadius.x * rect.width / 2.0f, unitRadius.y * rect.height / 2.0f);
        return edgePoint.magnitude;
    }
}
