/// <summary>
/// Available modes for a bezier curve's control points.
/// </summary>
public enum BezierControlPointMode
{
	/// <summary>
	/// With no values assigned, Free is 0, Aligned 1 and Mirrored 2, so Free is the default.
	/// </summary>
	Free, Aligned, Mirrored
}
