/*
 * Sets the parent Canvas scale factor every frame, including in the editor. It blends a DPI-based
 * scale with a resolution-based scale. The DPI comes from the screen, or from a fallback value
 * when the screen reports none. The resolution part fits the screen to the reference size, and
 * dpiResolutionWeight picks the mix between the two.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[ExecuteInEditMode]
[RequireComponent(typeof(Canvas))]
public class CanvasDPIResolutionScaler : UIBehaviour
{
    public float referenceDPI = 96.0f;
    public float fallbackDPI = 96.0f;
    public bool alwaysUseFallbackDPI = false;
    public Vector2 referenceResolution = new Vector2(480.0f, 320.0f);
    [Range(0.0f, 1.0f)]
    public float dpiResolutionWeight = 0.5f;

    private Canvas canvas;

    protected override void OnEnable()
    {
        base.OnEnable();
        canvas = GetComponent<Canvas>();
        UpdateScaleFactor();
    }

    private void Update()
    {
        UpdateScaleFactor();
    }

    private void UpdateScaleFactor()
    {
        float dpi = Screen.dpi;
        // Screen.dpi is 0 when the platform cannot report it, so the fallback keeps the division
        // meaningful.
        if (alwaysUseFallbackDPI || dpi == 0)
        {
            dpi = fallbackDPI;
        }

        var dpiScaleFactor = dpi / referenceDPI;
        // The tighter axis wins. For example, a 960x480 screen against 480x320 gives 2.0 and 1.5,
        // so the ratio is 1.5.
        var resolutionScaleRatio = Mathf.Min(Screen.width / referenceResolution.x, Screen.height / referenceResolution.y);
        // A weight of 0 uses DPI only and 1 uses resolution only. At 0.5 with a DPI factor of 1.0
        // and a ratio of 1.5, the result is 1.25.
        SetScaleFactor(Mathf.Lerp(dpiScaleFactor, resolutionScaleRatio, dpiResolutionWeight));
    }

    private void SetScaleFactor(float scaleFactor)
    {
        // Skipping equal values avoids assigning the canvas every frame when nothing has changed.
        if (canvas.scaleFactor == scaleFactor)
        {
            return;
        }

        canvas.scaleFactor = scaleFactor;
    }
}
