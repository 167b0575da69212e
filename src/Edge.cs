/*
 * Empty MonoBehaviour, not a Piece, with no fields or behavior.
 */
using UnityEngine;

public class Edge : MonoBehaviour
{
}
