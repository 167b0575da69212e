namespace GooglePlayGames.BasicApi.Events
{
	/// <summary>
	/// Event visibility enum. An event may be in any of
	/// these states.
	/// </summary>
	public enum EventVisibility
	{
		/// <summary>The event is hidden.</summary>
		Hidden = 1,

		/// <summary>The event is revealed.</summary>
		Revealed = 2
	}
}
