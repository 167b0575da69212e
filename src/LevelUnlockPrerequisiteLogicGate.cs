/// <summary>
/// The different methods for checking the status of level prerequisites.
/// </summary>
public enum LevelUnlockPrerequisiteLogicGate
{
	/// <summary>
	/// All prerequisites must have been completed to unlock the level.
	/// </summary>
	And,

	/// <summary>
	/// Only one prerequisite need be completed to unlock the level.
	/// </summary>
	Or,

	/// <summary>
	/// Primary prerequisite completion determines unlock state. Secondary
	/// prerequisite completion controls the secondary icon animation.
	/// </summary>
	Secondary
}
