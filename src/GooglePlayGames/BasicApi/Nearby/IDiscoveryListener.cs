namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Listener for discovery events.
	/// </summary>
	public interface IDiscoveryListener
	{
		/// <summary>
		/// Called when an endpoint is discovered.
		/// </summary>
		/// <param name="discoveredEndpoint">Discovered endpoint.</param>
		void OnEndpointFound(EndpointDetails discoveredEndpoint);

		/// <summary>
		/// Called when an endpoint is lost.
		/// </summary>
		/// <param name="lostEndpointId">Lost endpoint Id.</param>
		void OnEndpointLost(string lostEndpointId);
	}
}
