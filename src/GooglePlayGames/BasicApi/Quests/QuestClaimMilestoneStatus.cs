using GooglePlayGames.BasicApi.Events;

namespace GooglePlayGames.BasicApi.Quests
{
	/// <summary>
	/// Status codes for a <see cref="IQuestsClient.ClaimMilestone"/>
	/// call.
	/// </summary>
	public enum QuestClaimMilestoneStatus
	{
		/// <summary>
		/// Success.  
		/// </summary>
		Success = 0,

		/// <summary>
		/// Error attempting. 
		/// </summary>
		BadInput = 1,

		/// <summary>
		/// An error occured fetching the requested quests.
		/// </summary>
		InternalError = 2,

		/// <summary> User is not authorized to view the currently fetched
		/// set of quests.
		/// </summary>
		NotAuthorized = 3,

		/// <summary>
		/// The request timed out.
		/// </summary>
		Timeout = 4,

		/// <summary>
		/// Milestone has already been claimed.
		/// </summary>
		MilestoneAlreadyClaimed = 5,

		/// <summary>
		/// Milestone didn't claim correctly.
		/// </summary>
		MilestoneClaimFailed = 6,
	}
}
