namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Initialization status.
	/// </summary>
	public enum InitializationStatus
	{
		/// <summary>
		/// The client was successfully configured.
		/// </summary>
		Success = 0,

		/// <summary>
		/// Version update required.
		/// </summary>
		VersionUpdateRequired = 1,

		/// <summary>
		/// An internal error occurred.
		/// </summary>
		InternalError = 2
	}
}
