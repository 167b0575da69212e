/*
 * Grid piece with no behavior beyond what Piece provides.
 */
using UnityEngine;

public class BlankPlatform : Piece
{
}
