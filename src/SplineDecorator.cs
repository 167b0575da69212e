/*
 * On Awake, spawns frequency rounds of the items at evenly spaced spline parameters, optionally
 * faces each along the curve, and parents them here.
 */
using UnityEngine;

public class SplineDecorator : MonoBehaviour {

	public BezierSpline spline;

	public int frequency;

	public bool lookForward;

	public Transform[] items;

	private void Awake () {
		if (frequency <= 0 || items == null || items.Length == 0) {
			return;
		}
		float stepSize = frequency * items.Length;
		// A looped spline must not put an item at t = 1, which coincides with t = 0. Example: 4
		// items give 0, ¼, ½, ¾ looped, and 0, ⅓, ⅔, 1 open.
		if (spline.Loop || stepSize == 1) {
			stepSize = 1f / stepSize;
		}
		else {
			stepSize = 1f / (stepSize - 1);
		}
		for (int p = 0, f = 0; f < frequency; f++) {
			for (int i = 0; i < items.Length; i++, p++) {
				Transform item = Instantiate(items[i]);
				Vector3 position = spline.GetPoint(p * stepSize);
				// The position is set before parenting, so the point acts as a world position, and
				// assigning the parent keeps it there.
				item.transform.localPosition = position;
				if (lookForward) {
					item.transform.LookAt(position + spline.GetDirection(p * stepSize));
				}
				item.transform.parent = transform;
			}
		}
	}
}
