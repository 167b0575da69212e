/*
 * Groups a locomotive and its carriages with the path they follow. A new train starts in
 * Stopped_2. UpdateTransformFromPath places every piece at a distance along the path.
 * GetDistanceOffset maps a state and a step fraction t from 0 to 1 to the distance covered within
 * that step.
 */
using System.Collections.Generic;
using UnityEngine;

public class Train
{
	public Locomotive locomotive;
	public List<Carriage> carriages;
	public TrackCurve curve;
	public int curveDistance;
	public int progress;
	public TrainPath path;
	public TrainState state;

	public Train(Locomotive locomotive, List<Carriage> carriages) {
		this.locomotive = locomotive;
		this.carriages = carriages;
		this.state = TrainState.Stopped_2;
	}

	public void UpdateTransformFromPath(float distance) {
		path.UpdatePieceTransform(locomotive, distance);
		for (var i=0; i<carriages.Count; i++)
		{
			// Carriage i sits i+1 units behind the locomotive.
			path.UpdatePieceTransform(carriages[i], distance - i - 1);
		}
	}

	public float GetDistanceOffset(float t) {
		return GetDistanceOffset(state, t);
	}

	public static float GetDistanceOffset(TrainState state, float t)
	{
		switch (state)
		{
			case TrainState.Moving: return t;
			case TrainState.Stopped_1: return 0;
			case TrainState.Stopped_2: return 0;
			// The phases join without jumps. Starting_1 runs from 0 to 0.25 and Starting_2 from
			// 0.25 to 1. StartingAndStopping goes 0 to 0.25, then 0.25 to 0.75, then 0.75 to 1.
			case TrainState.Starting_1: return Mathf.Pow(t*0.5f, 2);
			case TrainState.Starting_2: return Mathf.Pow(0.5f+t*0.5f, 2);
			case TrainState.Stopping_1: return 1-Mathf.Pow(0.5f+(1-t)*0.5f, 2);
			case TrainState.Stopping_2: return 1-Mathf.Pow((1-t)*0.5f, 2);
			case TrainState.StartingAndStopping_1: return Mathf.Pow(t*0.5f, 2);
			case TrainState.StartingAndStopping_2: return 0.25f+t*0.5f;
			case TrainState.StartingAndStopping_3: return 1-Mathf.Pow((1-t)*0.5f, 2);
		}
		return 0;
	}
}
