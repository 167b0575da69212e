/*
 * Drives an orthographic camera over a set of ground points. Each frame it first re-fits the
 * orthographic size so every point's corners fit on screen. It then divides that size by a user
 * scale and shifts the camera by a pixel offset. Touch input pans with one finger and pinches with
 * two, and after release inertia moves the offset while a rubber-band pull brings any overshoot
 * back inside the content bounds. DOTween tweens can animate scale and offset, and while an offset
 * tween runs the rubber band and inertia stand aside.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using DG.Tweening;

[RequireComponent(typeof(Camera))]
public class AutoSizeCamera : MonoBehaviour {
    /// <summary>
    /// Ground positions (x maps to world x, y to world z) whose corner squares define the area to
    /// fit; the first four use the wider 0.75 corners, the rest use 0.5.
    /// </summary>
    public List<Vector2> points;
    /// <summary>
    /// Extra ground positions, always fitted with the unpadded 0.5 corners.
    /// </summary>
    public List<Vector2> pointsAddedManually;
    public float mouseMaximumTileWidthInches;
    public float mouseMaximumZoomedTileWidthInches;
    public float touchMaximumTileWidthInches;
    public float touchMaximumZoomedTileWidthInches;
    /// <summary>
    /// Pixel shift subtracted from the screen point the camera recentres on.
    /// </summary>
    public Vector2 center;
    /// <summary>
    /// Extra zoom factor that divides the orthographic size along with the scale, and also rescales
    /// the bounds in the rubber-band checks.
    /// </summary>
    public float zoom;
    /// <summary>
    /// Each frame the camera is first placed distance units back along its forward from this point,
    /// and only then shifted in its own plane by the offset.
    /// </summary>
    public Vector3 target;
    public float distance;
    /// <summary>
    /// When true, scale and offset are used as they are: no rubber band on either, and no coasting
    /// or spring-back.
    /// </summary>
    public bool manual;

    /// <summary>
    /// Corner offsets added to each point, all at height 0.3.
    /// </summary>
    static Vector3[] cornersPadding = new Vector3[] { new Vector3(-0.75f, 0.3f, -0.75f), new Vector3(0.75f, 0.3f, -0.75f), new Vector3(0.75f, 0.3f, 0.75f), new Vector3(-0.75f, 0.3f, 0.75f) };
    static Vector3[] cornersNoPadding = new Vector3[] { new Vector3(-0.5f, 0.3f, -0.5f), new Vector3(0.5f, 0.3f, -0.5f), new Vector3(0.5f, 0.3f, 0.5f), new Vector3(-0.5f, 0.3f, 0.5f) };

    new private Camera camera;

    private float maximumScale;
    private float optimalScale;
    private bool dragging;
    private Vector2 firstPosition;
    private Vector2 secondPosition;
    private Vector2 midpoint;
    /// <summary>
    /// Pan in screen pixels; a positive x moves the camera toward screen right.
    /// </summary>
    private Vector2 offset;
    private Vector2 velocity;
    /// <summary>
    /// Zoom multiplier over the fit-all size; larger values zoom in, because the orthographic size
    /// is divided by it.
    /// </summary>
    private float scale;
    private Vector2 screenCenter;
    private Vector2 screenSize;
    private Vector2 previousScreenSize;

    private Vector2 initialFirstPosition;
    private Vector2 initialSecondPosition;
    /// <summary>
    /// Pinch anchor: the pinch centre relative to screen centre, plus offset, divided by the
    /// starting scale, so it is in unscaled pixels.
    /// </summary>
    private Vector2 initialMidpoint;
    private float initialScale;

    /// <summary>
    /// Null whenever no tween of that kind is running, because each tween clears its own field on
    /// completion.
    /// </summary>
    private Tweener scaleTweener;
    private Tweener offsetTweener;

    public float minimumLandscapeScale = 0.5f;
    public float minimumPortraitScale = 0.5f;
    public float minimumOptimalScaleMultiplier = 1.2f;

    public Vector2 Offset {
        get { return offset; }
        set { offset = value; }
    }
    public float OptimalScale {
        get { return optimalScale; }
    }
    public float Scale {
        get { return scale; }
        set { scale = value; }
    }

    /// <summary>
    /// A square screen counts as landscape.
    /// </summary>
    float minimumScale {
        get { return Screen.height <= Screen.width ? minimumLandscapeScale : minimumPortraitScale; }
    }

    private void Awake() {
        camera = GetComponent<Camera>();
        dragging = false;
        offset = default(Vector2);
    }

    /// <summary>
    /// The order matters: AutoSize must fit the camera before the scale limits are measured, and
    /// the scale must be applied before the optimal offset is read from the zoomed bounds.
    /// </summary>
    private void Start() {
        GetScreenSizeAndCenter();

        AutoSize();
        CalculateMaximumScale();
        CalculateOptimalScale();
        scale = optimalScale;
        SetSizeAndPositionFromScaleAndOffset();
        SetOptimalOffset();

        previousScreenSize = screenSize;
    }

    /// <summary>
    /// AutoSize's ratio undoes the previous frame's division by the scale, so re-applying the scale
    /// each frame does not compound; the limits are measured at that fit size before touch
    /// handling.
    /// </summary>
    private void LateUpdate() {
        GetScreenSizeAndCenter();
        OffsetFromTarget();
        AutoSize();
        AutoAdjustIfScreenSizeChanges();
        if (Input.multiTouchEnabled) {
            CalculateMaximumScale();
            CalculateOptimalScale();
            ScaleAndOffset();
        }
        // zoom with keyboard (useful in editor)
        if (Input.GetKey(KeyCode.PageUp))
            scale *= 1.01f;
        if (Input.GetKey(KeyCode.PageDown))
            scale /= 1.01f;
        SetSizeAndPositionFromScaleAndOffset();
    }

    private void GetScreenSizeAndCenter() {
        // Clamped to at least 1 pixel per axis so later ratios and halves never divide by zero.
        screenSize = new Vector2(Mathf.Max(1, Screen.width), Mathf.Max(1, Screen.height));
        screenCenter = screenSize / 2;
    }

    private void OffsetFromTarget() {
        transform.position = target - transform.forward * distance;
    }

    /// <summary>
    /// Orthographic extents scale linearly with the size, so multiplying by the larger of the width
    /// and height ratios makes the content just fit. For example, content 2000 px wide on a 1000 px
    /// screen gives ratio 2 and doubles the size. A zero, negative or NaN size is first reset to 20
    /// so there is something to scale.
    /// </summary>
    private void AutoSize() {
        if (float.IsNaN(camera.orthographicSize) || camera.orthographicSize <= 0) {
            camera.orthographicSize = 20f;
        }
        Rect rectFit = GetScreenFitRect();
        float ratio = Mathf.Max(rectFit.width / screenSize.x, rectFit.height / screenSize.y);
        camera.orthographicSize *= ratio;
    }

    private void SetOptimalOffset() {
        Rect screenFitRect = GetScreenFitRect();
        Vector2 screenHalf = screenSize / 2;
        // Per axis: if the content overflows the low side of a screen centred on the origin, the
        // offset aligns that edge with the screen edge; otherwise the high side is checked.
        // Example: min -700 on a 1000 px screen gives t0 = -200 and offset -200. If neither side
        // overflows, the offset keeps its value.
        for (int comp = 0; comp < 2; comp++) {
            float t0 = screenFitRect.min[comp] + screenHalf[comp];
            float t1 = screenFitRect.max[comp] - screenHalf[comp];
            if (t0 < 0)
                offset[comp] = t0;
            else if (t1 > 0)
                offset[comp] = t1;
        }
    }

    /// <summary>
    /// Bounds are in screen pixels relative to the projected world origin; the rect starts empty at
    /// zero, so it always contains the origin.
    /// </summary>
    private Rect GetScreenFitRect() {
        Vector2 originOnScreen = camera.WorldToScreenPoint(Vector3.zero);
        Rect result = default(Rect);
        for (int ii = 0; ii < points.Count; ii++) {
            var corners = ii < 4 ? cornersPadding : cornersNoPadding;
            result = ExpandRectForCorners(result, points[ii], originOnScreen, corners);
        }
        for (int ii = 0; ii < pointsAddedManually.Count; ii++) {
            result = ExpandRectForCorners(result, pointsAddedManually[ii], originOnScreen, cornersNoPadding);
        }
        return result;
    }

    private Rect ExpandRectForCorners(Rect rect, Vector2 point, Vector2 originOnScreen, Vector3[] corners) {
        foreach (Vector3 corner in corners) {
            Vector2 vec = (Vector2)camera.WorldToScreenPoint(new Vector3(point.x, 0, point.y) + corner) - originOnScreen;
            rect.max = Vector2.Max(rect.max, vec);
            rect.min = Vector2.Min(rect.min, vec);
        }
        return rect;
    }

    /// <summary>
    /// dist is the horizontal screen distance in inches from the origin's projection to the
    /// farthest corner of the 2×2 ground square around it. The ratio is the scale at which that
    /// distance reaches the configured width, never below minimumScale. Example: 0.5 inch now with
    /// a 2 inch limit gives maximumScale 4.
    /// </summary>
    private void CalculateMaximumScale() {
        float maxDist = Input.mousePresent ? mouseMaximumZoomedTileWidthInches : touchMaximumZoomedTileWidthInches;
        float dist = GetMaxScreenPoint(Vector2.one, camera.WorldToScreenPoint(Vector3.zero)).x / Screen.dpi;
        maximumScale = Mathf.Max(maxDist / dist, minimumScale);
    }

    /// <summary>
    /// Uses the same measure as the maximum, clamped between minimumScale times the multiplier and
    /// 1, so the optimal view never zooms in past fit-all.
    /// </summary>
    private void CalculateOptimalScale() {
        float optDist = Input.mousePresent ? mouseMaximumTileWidthInches : touchMaximumTileWidthInches;
        float dist = GetMaxScreenPoint(Vector2.one, camera.WorldToScreenPoint(Vector3.zero)).x / Screen.dpi;
        optimalScale = Mathf.Clamp(optDist / dist, minimumScale * minimumOptimalScaleMultiplier, 1f);
    }

    public void StopMovement() {
        velocity = Vector2.zero;
    }

    /// <summary>
    /// Takes over a gesture already in progress, seeding the same anchors as the Began branches of
    /// ScaleAndOffset, and re-enables interaction. It does nothing when there are no touches.
    /// </summary>
    public void StartLateDrag() {
        if (Input.touchCount == 0) {
            return;
        }
        interactable = true;
        dragging = true;
        if (Input.touchCount == 1) {
            Touch t0 = Input.GetTouch(0);
            initialMidpoint = offset + t0.position;
            ClearOffsetTween();
        }
        else {
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            initialFirstPosition = t0.position;
            initialSecondPosition = t1.position;
            initialScale = scale;
            initialMidpoint = (offset + (initialFirstPosition + initialSecondPosition) / 2 - screenCenter) / initialScale;
            ClearScaleTween();
            ClearOffsetTween();
        }
        StopMovement();
    }

    /// <summary>
    /// True when any EventSystem raycast hit at the position is on the layer named "UI".
    /// </summary>
    private bool IsOverUI(Vector2 position) {
        var current = EventSystem.current;
        var ped = new PointerEventData(current);
        var prr = new List<RaycastResult>();
        ped.position = position;
        current.RaycastAll(ped, prr);
        foreach (var rr in prr) {
            if (rr.gameObject.layer == LayerMask.NameToLayer("UI")) {
                return true;
            }
        }
        return false;
    }

    public bool interactable = true;
    private void ScaleAndOffset() {
        float dt = Time.unscaledDeltaTime;

        if (interactable && Input.touchCount == 1) {
            // one finger, move
            Touch t0 = Input.GetTouch(0);
            if (t0.phase == TouchPhase.Began) {
                // A touch over UI returns before the coasting step below and leaves dragging
                // unset, so the later phases of this touch are ignored.
                if (IsOverUI(t0.position)) {
                    return;
                }
                dragging = true;
                // Anchors the pan so that offset = anchor - position keeps the content under the
                // finger; moving the finger 100 px right lowers the offset by 100.
                initialMidpoint = offset + t0.position;
                StopMovement();
                ClearOffsetTween();
            }
            else if (dragging) {
                // Velocity in pixels per second, opposite to the finger and smoothed with weight
                // dt*10, is kept for the coast after release.
                Vector3 dragVelocity = -t0.deltaPosition / dt;
                velocity = Vector3.Lerp(velocity, dragVelocity, dt * 10);
                if (t0.phase == TouchPhase.Moved) {
                    midpoint = t0.position;
                    offset = initialMidpoint - midpoint;
                }
                else if (t0.phase == TouchPhase.Ended) {
                    dragging = false;
                }
            }
        }
        else if (interactable && Input.touchCount == 2) {
            // two fingers, scale
            Touch t0 = Input.GetTouch(0);
            Touch t1 = Input.GetTouch(1);
            if (t0.phase == TouchPhase.Began || t1.phase == TouchPhase.Began) {
                dragging = true;
                initialFirstPosition = t0.position;
                initialSecondPosition = t1.position;
                initialScale = scale;
                // This is the content point under the pinch centre in unscaled pixels; multiplying
                // it back by the stretched scale in the move branch keeps that point under the
                // centre.
                initialMidpoint = (offset + (initialFirstPosition + initialSecondPosition) / 2 - screenCenter) / initialScale;
                ClearScaleTween();
                ClearOffsetTween();
            }
            else if (dragging) {
                if (t0.phase == TouchPhase.Ended || t1.phase == TouchPhase.Ended) {
                    // Lifting one finger springs the scale back into its limits and hands the drag
                    // to the remaining finger, re-anchored like a one-finger start.
                    ResetScale();
                    StopMovement();
                    if (t0.phase != TouchPhase.Ended) {
                        initialMidpoint = offset + t0.position;
                    }
                    else if (t1.phase != TouchPhase.Ended) {
                        initialMidpoint = offset + t1.position;
                    }
                    else {
                        dragging = false;
                    }
                }
                else if (t0.phase == TouchPhase.Moved || t1.phase == TouchPhase.Moved) {
                    firstPosition = t0.position;
                    secondPosition = t1.position;

                    float initialDistance = Vector2.Distance(initialFirstPosition, initialSecondPosition);
                    float fingerDistance = Vector2.Distance(firstPosition, secondPosition);
                    // Example: fingers 100 px apart that spread to 200 px, starting from
                    // initialScale 1, give scale 2.
                    scale = initialScale * fingerDistance / initialDistance;

                    midpoint = (firstPosition + secondPosition) / 2 - screenCenter;

                    // StretchScale lets the pinch go past the limits, with resistance.
                    offset = initialMidpoint * StretchScale(scale) - midpoint;
                }
            }
        }
        else if (Input.touchCount == 0) {
            dragging = false;
        }

        // Coasting and spring-back run only when no finger drags, no offset tween runs and manual
        // is off.
        if (!dragging && offsetTweener == null && !manual) {
            Vector2 stretchOffset = GetOverlap(StretchScale(scale) / zoom);
            for (int comp = 0; comp < 2; comp++) {
                if (stretchOffset[comp] != 0) {
                    float currentVelocity = velocity[comp];
                    // An axis outside the bounds eases toward offset plus the overlap, with about
                    // 0.2 s smoothing, and feeds the velocity back.
                    offset[comp] = Mathf.SmoothDamp(offset[comp], offset[comp] + stretchOffset[comp], ref currentVelocity, 0.2f, Mathf.Infinity, dt);
                    velocity[comp] = currentVelocity;
                }
                else {
                    // Otherwise the velocity decays to 13.5% per second regardless of frame rate,
                    // snaps to zero below 1 px/s, and moves the offset.
                    velocity[comp] *= Mathf.Pow(0.135f, dt);
                    if (Mathf.Abs(velocity[comp]) < 1) {
                        velocity[comp] = 0;
                    }
                    offset[comp] += velocity[comp] * dt;
                }
            }
        }
    }

    /// <summary>
    /// Tweens only when the scale is out of range; a scale within the limits is left alone.
    /// </summary>
    private void ResetScale(float duration = 0.5f) {
        ClearScaleTween();
        if (scale < minimumScale) {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, minimumScale, duration).SetEase(Ease.OutCubic));
        }
        else if (scale > maximumScale) {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, maximumScale, duration).SetEase(Ease.OutCubic));
        }
    }

    public void ResetToOptimalScale(float duration = 0.5f, Ease ease = Ease.OutCubic) {
        ResetToScaleAndOffset(optimalScale, Vector2.zero, duration, ease);
    }

    /// <summary>
    /// Stops coasting and both tweens first; a component already at its target gets no tween, so
    /// its tweener stays null.
    /// </summary>
    public void ResetToScaleAndOffset(float newScale, Vector2 newOffset, float duration = 0.5f, Ease ease = Ease.OutCubic) {
        StopMovement();
        ClearScaleTween();
        ClearOffsetTween();
        if (scale != newScale) {
            SetScaleTween(DOTween.To(() => scale, x => scale = x, newScale, duration).SetEase(ease));
        }
        if (offset != newOffset) {
            SetOffsetTween(DOTween.To(() => offset, x => offset = x, newOffset, duration).SetEase(ease));
        }
    }

    void ClearScaleTween() {
        if (scaleTweener != null) {
            scaleTweener.Kill();
            scaleTweener = null;
        }
    }

    /// <summary>
    /// OnComplete clears the field, so a finished tween leaves null, which re-enables the rubber
    /// band and coasting.
    /// </summary>
    void SetScaleTween(Tweener tweener) {
        tweener.OnComplete(ClearScaleTween);
        scaleTweener = tweener;
    }

    void ClearOffsetTween() {
        if (offsetTweener != null) {
            offsetTweener.Kill();
            offsetTweener = null;
        }
    }

    void SetOffsetTween(Tweener tweener) {
        tweener.OnComplete(ClearOffsetTween);
        offsetTweener = tweener;
    }

    /// <summary>
    /// Divides the fit size from AutoSize by the stretched scale, then recentres the camera on the
    /// screen point at offset from the screen centre.
    /// </summary>
    private void SetSizeAndPositionFromScaleAndOffset() {
        // update size (zoom level)
        camera.orthographicSize /= StretchScale(scale) * zoom;
        // get offset considering boundaries
        Vector2 newOffset = !manual && offsetTweener == null ? GetRubberOffset() : offset;
        // set new world position
        Vector3 newWorldPosition = camera.ScreenToWorldPoint(newOffset + screenCenter - center);
        // now update offset to be relative to the current world position. this should fit the screen exactly where the camera should be
        Vector3 newOffset3 = transform.InverseTransformPoint(newWorldPosition);
        // Moves only along the camera's right and up, so its distance from target along forward is
        // kept.
        transform.localPosition += newOffset3.x * transform.right + newOffset3.y * transform.up;
    }

    /// <summary>
    /// Returns the displayed offset, where any overshoot past the bounds is damped. Example: a 100
    /// px correction on a 1000 px axis gives RubberDelta ≈ 52.1, so the offset moves only 47.9
    /// toward the bounds.
    /// </summary>
    private Vector2 GetRubberOffset() {
        Vector2 result = offset;
        Vector2 stretch = GetOverlap(1f / zoom / zoom);
        for (int comp = 0; comp < 2; comp++) {
            if (stretch[comp] != 0)
                result[comp] += stretch[comp] - RubberDelta(stretch[comp], screenSize[comp]);
        }
        return result;
    }

    /// <summary>
    /// Example: maximumScale 2 and scale 3 give 2 + RubberDelta(1, 1) ≈ 2.355.
    /// </summary>
    private float StretchScale(float scale) {
        if (manual) {
            return scale;
        }
        if (scale < minimumScale) {
            return minimumScale + RubberDelta(scale - minimumScale, 1);
        }
        if (scale > maximumScale) {
            return maximumScale + RubberDelta(scale - maximumScale, 1);
        }
        return scale;
    }

    /// <summary>
    /// Grows with overStretching but stays below viewSize, keeps its sign, and is zero at zero.
    /// </summary>
    private static float RubberDelta(float overStretching, float viewSize) {
        return (1f - 1f / (Mathf.Abs(overStretching) * 0.55f / viewSize + 1f)) * viewSize * Mathf.Sign(overStretching);
    }

    /// <summary>
    /// Per axis, returns the pixel change to offset that puts the content edge back at the screen
    /// edge, or zero when the edge is already inside. The bounds are first made symmetric by
    /// mirroring the farther side. Content smaller than the screen returns -offset. Example: min
    /// -800, offset -400, screen centre 500 give overlapMin 100, and an offset of -300 meets the
    /// edge.
    /// </summary>
    private Vector2 GetOverlap(float scaleBy) {
        Rect screenFitRect = GetScreenFitRect();
        Vector2 min = screenFitRect.min * scaleBy;
        Vector2 max = screenFitRect.max * scaleBy;
        for (int comp = 0; comp < 2; comp++) {
            if (min[comp] < -max[comp])
                max[comp] = -min[comp];
            else if (max[comp] > -min[comp])
                min[comp] = -max[comp];
        }
        Vector2 size = max - min;
        Vector2 overlapMin = min - offset + screenCenter;
        Vector2 overlapMax = max - offset - screenCenter;
        Vector2 stretch = Vector2.zero;
        for (int comp = 0; comp < 2; comp++) {
            if (size[comp] < screenSize[comp]) {
                stretch[comp] = -offset[comp];
            }
            else if (overlapMin[comp] > 0) {
                stretch[comp] = overlapMin[comp];
            }
            else if (overlapMax[comp] < 0) {
                stretch[comp] += overlapMax[comp];
            }
        }
        return stretch;
    }

    /// <summary>
    /// Component-wise maximum of the screen positions of the four ground corners (±size.x, 0,
    /// ±size.y), relative to center.
    /// </summary>
    public Vector2 GetMaxScreenPoint(Vector2 size, Vector2 center) {
        return Vector2.Max(camera.WorldToScreenPoint(new Vector3(size.x, 0, size.y)), Vector2.Max(camera.WorldToScreenPoint(new Vector3(-size.x, 0, size.y)), Vector2.Max(camera.WorldToScreenPoint(new Vector3(size.x, 0, -size.y)), camera.WorldToScreenPoint(new Vector3(-size.x, 0, -size.y))))) - center;
    }

    /// <summary>
    /// On a resize outside a drag, clamps the scale to its limits, pushes the offset back within
    /// bounds and stops coasting; the new size is recorded either way, so this runs once per
    /// change.
    /// </summary>
    private void AutoAdjustIfScreenSizeChanges() {
        if (screenSize != previousScreenSize) {
            if (!dragging) {
                scale = Mathf.Clamp(scale, minimumScale, maximumScale);
                offset += GetOverlap(scale / zoom);
                StopMovement();
            }
            previousScreenSize = screenSize;
        }
    }
}
