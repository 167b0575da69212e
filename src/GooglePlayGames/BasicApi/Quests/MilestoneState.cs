namespace GooglePlayGames.BasicApi.Quests
{
	/// <summary>
	/// Milestone state enum. A <see cref="Milestone"/> may be in any of
	/// these states.
	/// </summary>
	public enum MilestoneState
	{
		/// <summary>Milestone hasn't been started.</summary>
		NotStarted = 1,

		/// <summary>Milestone has been started.</summary>
		NotCompleted = 2,

		/// <summary>Milestone is completed, but the reward hasn't been claimed.</summary>
		CompletedNotClaimed = 3,

		/// <summary>Milestone completed and reward is claimed.</summary>
		Claimed = 4
	}
}
