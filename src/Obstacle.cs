/*
 * Piece reporting Blocking as true, plus one inspector flag.
 */
using UnityEngine;

public class Obstacle : Piece
{
	public bool flipWhenSlantedRight;

	public override bool Blocking
	{
		get
		{
			return true;
		}
	}
}
