/// <summary>
/// The different movement states for a train.
/// </summary>
public enum TrainState {
	/// <summary>
	/// Ten states numbered 0 to 9; Stopped_1 is 0, so it is the default value.
	/// </summary>
	Stopped_1, Stopped_2, Starting_1, Starting_2, Moving, Stopping_1, Stopping_2, StartingAndStopping_1, StartingAndStopping_2, StartingAndStopping_3
}
