/// <summary>
/// Used to give tracks a type.
/// </summary>
public enum TrackType
{
	/// <summary>
	/// Values run from 0 to 3 in order, so Curved is the default.
	/// </summary>
	Curved,
	Partial,
	Straight,
	Crossing
}
