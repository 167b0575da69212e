/// <summary>
/// The phase of the simulation; Stopped is 0, so a default value means stopped.
/// </summary>
enum SimulationState {
	Stopped, Running, Intro, Outro
}
