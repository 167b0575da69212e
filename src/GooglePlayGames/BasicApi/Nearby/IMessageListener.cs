namespace GooglePlayGames.BasicApi.Nearby
{
	/// <summary>
	/// Interface for classes that receive the listen events from Nearby Connections.
	/// </summary>
	public interface IMessageListener
	{
		/// <summary>
		/// Called when a message is received on the specified endpoint.
		/// </summary>
		/// <param name="remoteEndpointId">Remote endpoint identifier.</param>
		/// <param name="data">Data.</param>
		/// <param name="isReliableMessage"><c>true</c> if the data was sent with Reliable Message.</param>
		void OnMessageReceived(string remoteEndpointId, byte[] data, bool isReliableMessage);

		/// <summary>
		/// Called when a remote endpoint departs.
		/// </summary>
		/// <param name="remoteEndpointId">Remote endpoint identifier.</param>
		void OnRemoteEndpointDisconnected(string remoteEndpointId);
	}
}
