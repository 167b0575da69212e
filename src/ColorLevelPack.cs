/*
 * Pushes a chosen texture into the "_diffuse" slot of every listed material each time the Texture
 * property is set. The texture present at enable time is remembered and written back on disable,
 * so editor changes are undone.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ColorLevelPack : MonoBehaviour
{
    public Material[] materials;

    [SerializeField]
    private Texture texture;
    private Texture originalTexture;
    public Texture Texture
    {
        get
        {
            return texture;
        }
        set
        {
            texture = value;
            // Assigning the serialized field directly does not reach this. Only setting the
            // property updates the materials.
            UpdateTexture();
        }
    }

    private void OnEnable()
    {
        // This only records the texture. It does not push it to the materials.
        originalTexture = Texture;
    }

    private void OnDisable()
    {
        Texture = originalTexture;
    }

    private void UpdateTexture()
    {
        foreach (Material material in materials)
        {
            material.SetTexture("_diffuse", texture);
        }
    }
}
