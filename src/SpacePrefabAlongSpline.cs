/*
 * Stores a prefab and a spacing value, and thanks to ExecuteInEditMode it also runs in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SpacePrefabAlongSpline : MonoBehaviour
{
	public GameObject prefab;
	public float spacing = 1;
}
