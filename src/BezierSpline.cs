/*
 * A chain of cubic Bézier curves sharing end points, kept in local space and evaluated in world
 * space. The parameter t runs from 0 to 1 across all curves; each curve joint has a control point
 * mode, which SetControlPoint enforces on the handle opposite the one that was set.
 */
using UnityEngine;

public class BezierSpline : MonoBehaviour {

	[SerializeField]
	private Vector3[] points;

	[SerializeField]
	private BezierControlPointMode[] modes;

	[SerializeField]
	private bool loop;

	public bool Loop {
		get {
			return loop;
		}
		set {
			loop = value;
			if (value) {
				modes[modes.Length - 1] = modes[0];
				SetControlPoint(0, points[0]);
			}
		}
	}

	private int CurveCount {
		get {
			return (points.Length - 1) / 3;
		}
	}

	public void SetControlPoint (int index, Vector3 point) {
		points[index] = point;
		if (loop) {
			if (index == 0) {
				points[points.Length - 1] = point;
			}
			else if (index == points.Length - 1) {
				points[0] = point;
			}
		}
		EnforceMode(index);
	}

	private void EnforceMode (int index) {
		int modeIndex = (index + 1) / 3;
		BezierControlPointMode mode = modes[modeIndex];
		if (mode == BezierControlPointMode.Free || !loop && (modeIndex == 0 || modeIndex == modes.Length - 1)) {
			return;
		}

		// The handle that was set (or the one before the joint, when the joint itself was set) stays;
		// the opposite handle is moved to match it.
		int middleIndex = modeIndex * 3;
		int fixedIndex, enforcedIndex;
		if (index <= middleIndex) {
			fixedIndex = middleIndex - 1;
			enforcedIndex = middleIndex + 1;
		}
		else {
			fixedIndex = middleIndex + 1;
			enforcedIndex = middleIndex - 1;
		}
		fixedIndex = (fixedIndex + points.Length - 1) % (points.Length - 1);
		enforcedIndex = (enforcedIndex + points.Length - 1) % (points.Length - 1);

		Vector3 middle = points[middleIndex];
		Vector3 enforcedTangent = middle - points[fixedIndex];
		if (mode == BezierControlPointMode.Aligned) {
			enforcedTangent = enforcedTangent.normalized * Vector3.Distance(middle, points[enforcedIndex]);
		}
		points[enforcedIndex] = middle + enforcedTangent;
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

	public void AddCurve () {
		Vector3 point = points[points.Length - 1];
		System.Array.Resize(ref points, points.Length + 3);
		for (int i = 3; i > 0; i--) {
			point.x += 1f;
			points[points.Length - i] = point;
		}

		System.Array.Resize(ref modes, modes.Length + 1);
		modes[modes.Length - 1] = modes[modes.Length - 2];
		EnforceMode(points.Length - 4);

		if (loop) {
			points[points.Length - 1] = points[0];
			modes[modes.Length - 1] = modes[0];
			EnforceMode(0);
		}
	}

	public void Reset () {
		points = new Vector3[] {
			new Vector3(1f, 0f, 0f),
			new Vector3(2f, 0f, 0f),
			new Vector3(3f, 0f, 0f),
			new Vector3(4f, 0f, 0f)
		};
		modes = new BezierControlPointMode[] {
			BezierControlPointMode.Free,
			BezierControlPointMode.Free
		};
		loop = false;
	}
}
