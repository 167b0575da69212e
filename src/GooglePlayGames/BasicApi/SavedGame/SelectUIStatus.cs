/*
 * Positive values mean a save was selected or the user closed the UI; negative values are errors.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Statuses which can result from an invocation of ShowSelectUIStatus.
	/// </summary>
	public enum SelectUIStatus
	{
		SavedGameSelected = 1,
		UserClosedUI = 2,
		InternalError = -1,
		TimeoutError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}
}
