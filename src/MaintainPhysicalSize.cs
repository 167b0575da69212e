/*
 * Rescales its object every frame so the rendered footprint keeps a fixed on-screen width in
 * inches, within the clamp range. The renderer's bounds are flattened to y = 0 and projected to
 * screen space, and their horizontal pixel span is divided by the screen DPI.
 */
using UnityEngine;

public class MaintainPhysicalSize : MonoBehaviour
{
    public float minimumScale;
    public float maximumScale;
    public float widthInches;
    public Transform indicator;

    private Renderer renderer;
    private Vector3[] corners;

    private void Start()
    {
        corners = new Vector3[4];
        renderer = GetComponentInChildren<Renderer>();
    }

    private void Update()
    {
        Bounds bounds = renderer.bounds;
        Camera camera = Camera.main;

        corners[0] = new Vector3(bounds.min.x, 0, bounds.min.z);
        corners[1] = new Vector3(bounds.max.x, 0, bounds.max.z);
        corners[2] = new Vector3(bounds.min.x, 0, bounds.max.z);
        corners[3] = new Vector3(bounds.max.x, 0, bounds.min.z);

        Vector3 min = new Vector3(Screen.width, Screen.height);
        Vector3 max = Vector3.zero;

        foreach (Vector3 corner in corners)
        {
            Vector3 point = camera.WorldToScreenPoint(corner);

            min = Vector3.Min(min, point);
            max = Vector3.Max(max, point);
        }

        float width = (max.x - min.x) / Screen.dpi;

        if (width != widthInches)
        {
            // Scaling is proportional to the current ratio: at scale 2, with a measured width of 4
            // inches and a target of 3, the new scale is 2 * 3 / 4 = 1.5.
            float sc = Mathf.Clamp(transform.localScale.x * widthInches / width, minimumScale, maximumScale);

            transform.localScale = new Vector3(sc, sc, sc);
        }
    }
}
