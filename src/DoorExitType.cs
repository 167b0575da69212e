/// <summary>
/// Selects a door's exit; Primary is 0, so it is the default.
/// </summary>
public enum DoorExitType
{
	Primary, Secondary
}
