/*
 * Piece that only holds a reference to its Driver.
 */
using UnityEngine;

public class Locomotive : Piece
{
	public Driver driver;
}
