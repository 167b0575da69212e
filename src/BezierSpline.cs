/*
 * A chain of cubic Bézier curves sharing end points, kept in local space and evaluated in world
 * space. The parameter t runs from 0 to 1 across all curves.
 */
using UnityEngine;

public class BezierSpline : MonoBehaviour {

	[SerializeField]
	private Vector3[] points;

	[SerializeField]
	private bool loop;

	public bool Loop {
		get {
			return loop;
		}
	}

	private int CurveCount {
		get {
			return (points.Length - 1) / 3;
		}
	}

	// Returns the curve's index of its first point, and turns t into that curve's own parameter.
	private int GetCurve (ref float t) {
		if (t >= 1f) {
			t = 1f;
			return points.Length - 4;
		}
		t = Mathf.Clamp01(t) * CurveCount;
		int i = (int)t;
		t -= i;
		return i * 3;
	}

	public Vector3 GetPoint (float t) {
		int i = GetCurve(ref t);
		return transform.TransformPoint(Bezier.GetPoint(points[i], points[i + 1], points[i + 2], points[i + 3], t));
	}

	public Vector3 GetDirection (float t) {
		int i = GetCurve(ref t);
		return transform.TransformVector(Bezier.GetFirstDerivative(points[i], points[i + 1], points[i + 2], points[i + 3], t)).normalized;
	}

	// World-space arc length; see Bezier.GetLength for what iterations means.
	public float GetLength (int iterations) {
		float length = 0f;
		for (int i = 0; i + 3 < points.Length; i += 3) {
			length += Bezier.GetLength(
				transform.TransformPoint(points[i]), transform.TransformPoint(points[i + 1]),
				transform.TransformPoint(points[i + 2]), transform.TransformPoint(points[i + 3]), iterations);
		}
		return length;
	}
}
