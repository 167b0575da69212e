/*
 * Piece with four child object references and a link to its paired wormhole.
 */
using UnityEngine;

public class Wormhole : Piece
{
	public GameObject up;

	public GameObject down;

	public GameObject left;

	public GameObject right;

	private Wormhole twin;

	public Wormhole Twin
	{
		get
		{
			return twin;
		}
		set
		{
			twin = value;
		}
	}
}
