/// <summary>
/// The different types of doors.
/// </summary>
public enum DoorType {
	/// <summary>
	/// The outer and inner entry and exit doors, numbered 0 to 3 in order.
	/// </summary>
	OuterEntry, OuterExit, InnerEntry, InnerExit
}
