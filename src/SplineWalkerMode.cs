/// <summary>
/// The different movement modes for a spline walker.
/// </summary>
public enum SplineWalkerMode {
	/// <summary>
	/// Once is 0 and so the default; Loop and PingPong follow as 1 and 2.
	/// </summary>
	Once, Loop, PingPong
}
