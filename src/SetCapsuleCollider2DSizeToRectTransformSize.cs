/*
 * Copies the RectTransform's size into the CapsuleCollider2D whenever it changes, and turns the
 * capsule to lie along its longer side. Checking happens every frame in a coroutine, in edit mode
 * as well.
 */
using System.Collections;
using UnityEngine;

// Keeps the collider size in step with the RectTransform, which can change
// size when the screen aspect ratio changes.
[ExecuteInEditMode]
[RequireComponent(typeof(CapsuleCollider2D))]
[RequireComponent(typeof(RectTransform))]
public class SetCapsuleCollider2DSizeToRectTransformSize : MonoBehaviour {
	private CapsuleCollider2D collider;
	private RectTransform rectTransform;

	private void OnEnable() {
		collider = GetComponent<CapsuleCollider2D>();
		rectTransform = GetComponent<RectTransform>();
		// Started by name so OnDisable can stop it by the same string.
		StartCoroutine("MaintainColliderSize");
	}

	private void OnDisable() {
		collider = null;
		rectTransform = null;
		StopCoroutine("MaintainColliderSize");
	}

	private IEnumerator MaintainColliderSize() {
		// Seeded with the collider's size, so nothing is written until the rect differs from it.
		Vector2 previousSize = collider.size;

		while (enabled) {
			Vector2 size = rectTransform.rect.size;

			if (size != previousSize) {
				CapsuleDirection2D direction = GetOptimalDirection(size);

				if (collider.direction != direction) {
					collider.direction = direction;
				}
				collider.size = size;
				previousSize = size;
			}

			yield return null;
		}
	}

	/// <summary>
	/// A square size counts as Horizontal.
	/// </summary>
	private static CapsuleDirection2D GetOptimalDirection(Vector2 size) {
		if (size.x < size.y) {
			return CapsuleDirection2D.Vertical;
		}
		return CapsuleDirection2D.Horizontal;
	}
}
