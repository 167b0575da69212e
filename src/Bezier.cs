/*
 * Evaluates quadratic and cubic Bézier curves and their derivatives from control points, and
 * estimates cubic arc length.
 */
using UnityEngine;

public static class Bezier {

	public static Vector3 GetPoint (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		// Clamping keeps out-of-range parameters pinned to the endpoints.
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * p0 +
			2f * oneMinusT * t * p1 +
			t * t * p2;
	}

	public static Vector3 GetFirstDerivative (Vector3 p0, Vector3 p1, Vector3 p2, float t) {
		return
			2f * (1f - t) * (p1 - p0) +
			2f * t * (p2 - p1);
	}

	public static Vector3 GetPoint (
		Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t
	) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			oneMinusT * oneMinusT * oneMinusT * p0 +
			3f * oneMinusT * oneMinusT * t * p1 +
			3f * oneMinusT * t * t * p2 +
			t * t * t * p3;
	}

	public static Vector3 GetFirstDerivative (
		Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, float t
	) {
		t = Mathf.Clamp01(t);
		float oneMinusT = 1f - t;
		return
			3f * oneMinusT * oneMinusT * (p1 - p0) +
			6f * oneMinusT * t * (p2 - p1) +
			3f * t * t * (p3 - p2);
	}

	public static float GetLength (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3) {
		// Averages the chord (a lower bound) with the control-polygon length (an upper bound);
		// both are equal for a straight, evenly spaced curve.
		return (Vector3.Distance(p0, p3) + Vector3.Distance(p0, p1) + Vector3.Distance(p2, p1) + Vector3.Distance(p3, p2)) / 2f;
	}

	/// <summary>
	/// Recursion stops only at 1, so iterations must be at least 1; n iterations sum 2^(n-1)
	/// pieces, for example 3 gives 4.
	/// </summary>
	public static float GetLength (Vector3 p0, Vector3 p1, Vector3 p2, Vector3 p3, int iterations) {
		if (iterations == 1)
		{
			return GetLength(p0, p1, p2, p3);
		}

		Vector3 left1 = (p1 - p0) * 0.5f + p0;
		Vector3 center1 = (p2 - p1) * 0.5f + p1;
		Vector3 right1 = (p3 - p2) * 0.5f + p2;

		Vector3 left2 = (center1 - left1) * 0.5f + left1;
		Vector3 right2 = (right1 - center1) * 0.5f + center1;

		// center2 is the curve point at t = 0.5, and the midpoints give each half its own cubic
		// control points.
		Vector3 center2 = (right2 - left2) * 0.5f + left2;

		return GetLength(p0, left1, left2, center2, iterations - 1) + GetLength(center2, right2, right1, p3, iterations - 1);
	}
}
