namespace GooglePlayGames.BasicApi.Quests
{
	/// <summary>
	/// Status of an attempt to accept a <see cref="Quest"/>.
	/// </summary>
	public enum QuestAcceptStatus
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
		/// The quest is no longer available.
		/// </summary>
		QuestNoLongerAvailable = 5,

		/// <summary>
		/// The quest is not started.
		/// </summary>
		QuestNotStarted = 6,
	}
}
