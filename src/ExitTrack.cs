/*
 * Track variant that adds a reference to a half-track object.
 */
using UnityEngine;

public class ExitTrack : Track
{
	public GameObject halfTrack;
}
