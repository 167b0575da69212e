/// <summary>
/// A level icon's progress state; Locked is 0, so it is the default.
/// </summary>
public enum LevelIconState {
	Locked, Unlocked, Completed
}
