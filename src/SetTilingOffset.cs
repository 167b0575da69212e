using UnityEngine;

[ExecuteInEditMode]
[RequireComponent(typeof(Renderer))]
public class SetTilingOffset : MonoBehaviour
{
    public Vector2 defaultScale;

    // Update scale per frame
    void Update()
    {
        // Get references
        Renderer renderer = GetComponent<Renderer>();
        Material material = renderer.sharedMaterial;

        // Get current scale
        Vector3 currentScale = transform.lossyScale;
        Vector2 newScale = new Vector2(currentScale.x / defaultScale.x, currentScale.y / defaultScale.y);

        // Set tiling section in center
        material.mainTextureOffset = (Vector2.one - newScale) / 2;

        // Set tiling
        material.mainTextureScale = newScale;
    }
}
