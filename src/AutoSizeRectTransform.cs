/*
 * Resizes this RectTransform to the bounding box of its active children that carry a LevelIcon,
 * plus padding on each side. It then shifts every child so that box is centred on the container's
 * local origin. It runs only when AutoSizeContainer is called.
 */
using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(RectTransform))]
public class AutoSizeRectTransform : MonoBehaviour {
    private RectTransform rectTransform;
    public Vector2 padding = Vector2.zero;

    private void Awake() {
        rectTransform = GetComponent<RectTransform>();
    }

    public void AutoSizeContainer() {
        Vector2 min = default(Vector2);
        Vector2 max = default(Vector2);
        bool first = true;
        for (int ii = 0; ii < rectTransform.childCount; ii++) {
            RectTransform child = rectTransform.GetChild(ii) as RectTransform;
            if (!child.gameObject.activeSelf) continue;
            if (!child.GetComponent<LevelIcon>()) continue;
            Rect childRect = child.rect;
            Vector2 childLocalPosition = child.localPosition;
            Vector2 childLocalScale = child.localScale;
            // Child corners come from its rect, scaled by localScale and offset by localPosition;
            // rotation is not taken into account.
            Vector2 minChild = childLocalPosition + Vector2.Scale(childRect.min, childLocalScale);
            Vector2 maxChild = childLocalPosition + Vector2.Scale(childRect.max, childLocalScale);
            if (first) {
                first = false;
                min = minChild;
                max = maxChild;
            }
            else {
                min = Vector2.Min(min, minChild);
                max = Vector2.Max(max, maxChild);
            }
        }
        // With no qualifying child, min and max stay zero, so the size is just twice the padding
        // and nothing moves.
        rectTransform.sizeDelta = max - min + padding * 2;
        Vector3 offset = (max + min) / 2;
        for (int ii = 0; ii < rectTransform.childCount; ii++) {
            RectTransform child = rectTransform.GetChild(ii) as RectTransform;
            // Every child is shifted, including inactive ones and those without a LevelIcon.
            child.localPosition -= offset;
        }
    }
}
