namespace GooglePlayGames.BasicApi.Quests
{
	/// <summary>
	/// Quest state enum. A <see cref="Quest"/> may be in any of
	/// these states.
	/// </summary>
	public enum QuestState
	{
		/// <summary>
		/// The quest is upcoming but has not started yet. It may be 
		/// visible to the player even in this state.
		/// </summary>
		Upcoming = 1,

		/// <summary>
		/// The quest is open but the player has not yet accepted it.
		/// </summary>
		Open = 2,

		/// <summary>
		/// The player has accepted the quest.
		/// </summary>
		Accepted = 3,

		/// <summary>
		/// The player has completed the quest.
		/// </summary>
		Completed = 4,

		/// <summary>
		/// The quest has expired and is no longer available. It may be visible
		/// to the player, but cannot be completed in this state. Progress
		/// made during this state will not be credited.
		/// </summary>
		Expired = 5,

		/// <summary>
		/// The quest is failed because it did not complete in time.
		/// </summary>
		Failed = 6
	}
}
