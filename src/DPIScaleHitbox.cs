/*
 * On mobile platforms, enlarges a UI element's local scale every frame so that its touch area
 * gains a fixed physical padding in inches. On other platforms the component disables itself in
 * Awake.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class DPIScaleHitbox : MonoBehaviour
{
    public Vector2 paddingInInches;

    private float dpi;
    private RectTransform rectTransform;

    private void Awake()
    {
        // A disabled component never gets LateUpdate, so the scale stays untouched on desktop.
        if (!Application.isMobilePlatform)
        {
            enabled = false;
        }
    }

    private void Start()
    {
        rectTransform = GetComponent<RectTransform>();
        // The DPI is read once, at start.
        dpi = Screen.dpi;
    }

    private void LateUpdate()
    {
        var rectSize = rectTransform.rect.size;
        var parentLossyScale = transform.parent.lossyScale;
        // Inches times DPI gives pixels. Dividing by the parent's lossy scale converts them into
        // local units. For example, with width 100, 0.2 inches, 300 dpi and a parent scale of 1,
        // the size becomes 160.
        var sizeWithPadding = rectSize + new Vector2(paddingInInches.x / parentLossyScale.x, paddingInInches.y / parentLossyScale.y) * dpi;
        // The scale is the padded size over the raw size, which is 1.6 in that example.
        rectTransform.localScale = new Vector3(sizeWithPadding.x / rectSize.x, sizeWithPadding.y / rectSize.y, 1);
    }
}
