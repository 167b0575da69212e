/*
 * Each frame copies this Graphic's colour, made fully opaque, to every other Graphic beneath it,
 * in edit mode as well. The list of children is taken once in Awake, so children added later are
 * not coloured.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(Graphic))]
public class SetChildGraphicColors : MonoBehaviour {
	private Graphic graphic;
	private Graphic[] childGraphics;

	private void Awake() {
		graphic = GetComponent<Graphic>();
		childGraphics = GetComponentsInChildren<Graphic>();
	}

	private void Update() {
		Color graphicColor = graphic.color;
		graphicColor.a = 1.0f;

		foreach (Graphic childGraphic in childGraphics) {
			// GetComponentsInChildren includes this object's own Graphic, so it is skipped here.
			if (childGraphic != graphic) {
				childGraphic.color = graphicColor;
			}
		}
	}
}
