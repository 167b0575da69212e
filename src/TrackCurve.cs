/*
 * Piece whose spline length is recomputed and cached each time it is enabled.
 */
using UnityEngine;

[RequireComponent(typeof(BezierSpline))]
public class TrackCurve : Piece
{
	public GameObject curvedTrack;

	public BezierSpline spline;

	private float length;

	public float Length
	{
		get
		{
			return length;
		}
	}

	private void OnEnable()
	{
		length = spline.GetLength(3);
	}
}
