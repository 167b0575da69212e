/*
 * Only Success is positive; every error code is negative, from -1 to -4.
 */
namespace GooglePlayGames.BasicApi.SavedGame
{
	/// <summary>
	/// Status codes for operations against ISavedGameClient.
	/// </summary>
	public enum SavedGameRequestStatus
	{
		Success = 1,
		TimeoutError = -1,
		InternalError = -2,
		AuthenticationError = -3,
		BadInputError = -4
	}
}
