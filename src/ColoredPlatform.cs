/*
 * Platform piece holding five editor-assigned object references and no logic.
 */
using UnityEngine;

public class ColoredPlatform : Piece
{
	public GameObject one;

	public GameObject two;

	public GameObject three;

	public GameObject four;

	public GameObject opposite;
}
