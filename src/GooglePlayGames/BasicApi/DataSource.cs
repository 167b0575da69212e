/*
 * Chooses between reads from cache or network and network-only reads, valued 0 and 1.
 */
namespace GooglePlayGames.BasicApi
{
	/// <summary>Enumeration of data sources.</summary>
	public enum DataSource
	{
		ReadCacheOrNetwork,
		ReadNetworkOnly
	}
}
