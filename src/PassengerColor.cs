/// <summary>
/// The different passenger colors which determine which goal they want to
/// ride a train to.
/// </summary>
public enum PassengerColor {
	/// <summary>
	/// Wildcard is fixed at -1, while Purple, Orange and Green take 0, 1 and 2.
	/// </summary>
	Purple, Orange, Green, Wildcard = -1
}
