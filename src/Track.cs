/*
 * Describes a track tile's connections and the path a train follows across it. Connections picks
 * one of the shared static arrays based on type and direction. Connected tests membership by
 * comparing array references, and GetOtherConnection finds the exit for a given entry.
 * GetPositionAlong maps t in [-0.5, 0.5] to a point on the tile in its parent's space.
 */
using UnityEngine;

public class Track : Piece
{
	/// <summary>
	/// Connected compares references, so Connections must return these exact instances, not copies
	/// with equal contents.
	/// </summary>
	private static Vector2i[] up = new Vector2i[] { Vector2i.up };

	private static Vector2i[] down = new Vector2i[] { Vector2i.down };

	private static Vector2i[] left = new Vector2i[] { Vector2i.left };

	private static Vector2i[] right = new Vector2i[] { Vector2i.right };

	private static Vector2i[] upLeft = new Vector2i[] { Vector2i.up, Vector2i.left };

	private static Vector2i[] upRight = new Vector2i[] { Vector2i.up, Vector2i.right };

	private static Vector2i[] downLeft = new Vector2i[] { Vector2i.down, Vector2i.left };

	private static Vector2i[] downRight = new Vector2i[] { Vector2i.down, Vector2i.right };

	private static Vector2i[] upDown = new Vector2i[] { Vector2i.up, Vector2i.down };

	private static Vector2i[] leftRight = new Vector2i[] { Vector2i.left, Vector2i.right };

	private static Vector2i[] all = Vector2i.fourCardinals;

	public TrackType type;

	public Vector2i[] Connections
	{
		get
		{
			switch (type)
			{
			case TrackType.Curved:
				return GetCurvedConnections();
			case TrackType.Partial:
				return GetPartialConnections();
			case TrackType.Straight:
				return GetStraightConnections();
			case TrackType.Crossing:
				return all;
			default:
				// Unknown types return null, which Connected treats as connected nowhere.
				return null;
			}
		}
	}

	public bool Connected(Vector2i direction)
	{
		Vector2i[] connections = Connections;
		if (direction == Vector2i.up)
		{
			return connections == all || connections == up || connections == upLeft || connections == upRight || connections == upDown;
		}
		if (direction == Vector2i.down)
		{
			return connections == all || connections == down || connections == downLeft || connections == downRight || connections == upDown;
		}
		if (direction == Vector2i.left)
		{
			return connections == all || connections == left || connections == upLeft || connections == downLeft || connections == leftRight;
		}
		if (direction == Vector2i.right)
		{
			return connections == all || connections == right || connections == upRight || connections == downRight || connections == leftRight;
		}
		return false;
	}

	public Vector2i GetOtherConnection(Vector2i connection)
	{
		if (type == TrackType.Crossing)
		{
			// A crossing passes straight through, returning the opposite side.
			return -connection;
		}
		Vector2i[] connections = Connections;
		if (connections == null)
		{
			return Vector2i.zero;
		}
		// This returns the first entry that differs from the entry side. For example, a curve
		// facing up has up and right, so entering from up gives right. A partial track entered
		// from its only side gives zero.
		foreach (Vector2i other in connections)
		{
			if (other != connection)
			{
				return other;
			}
		}
		return Vector2i.zero;
	}

	public Vector3 GetPositionAlong(Vector2i heading, float t)
	{
		Vector3 localOffset = Vector3.zero;
		t = Mathf.Clamp(t, -0.5f, 0.5f);
		switch (type)
		{
		case TrackType.Curved:
			// t is negated when travelling against the tile's direction, so the same path is
			// walked backward.
			localOffset = GetPositionAlongCurved(heading != direction ? -t : t);
			break;
		case TrackType.Straight:
			localOffset = GetPositionAlongStraight(heading != direction ? -t : t);
			break;
		case TrackType.Crossing:
			localOffset = new Vector3(t * heading.x, 0f, -heading.y * t);
			break;
		}
		// Partial tracks fall through the switch with zero offset, so they return the tile's own
		// position.
		return transform.localRotation * localOffset + transform.localPosition;
	}

	private Vector3 GetPositionAlongCurved(float t)
	{
		// This traces a quarter arc of radius 0.5 centered at (0.5, 0, 0.5): t = -0.5 gives (0.5,
		// 0, 0), t = 0 gives about (0.15, 0, 0.15), and t = 0.5 gives (0, 0, 0.5).
		float f = (0.5f - t) * Mathf.PI / 2f;
		return new Vector3(0.5f - Mathf.Cos(f) * 0.5f, 0f, 0.5f - Mathf.Sin(f) * 0.5f);
	}

	private Vector3 GetPositionAlongStraight(float t)
	{
		return new Vector3(0f, 0f, t);
	}

	private Vector2i[] GetCurvedConnections()
	{
		// Each direction maps to one corner pair, for example up to up-and-right.
		if (direction == Vector2i.up)
		{
			return upRight;
		}
		if (direction == Vector2i.down)
		{
			return downLeft;
		}
		if (direction == Vector2i.left)
		{
			return upLeft;
		}
		if (direction == Vector2i.right)
		{
			return downRight;
		}
		return null;
	}

	private Vector2i[] GetPartialConnections()
	{
		if (direction == Vector2i.up)
		{
			return up;
		}
		if (direction == Vector2i.down)
		{
			return down;
		}
		if (direction == Vector2i.left)
		{
			return left;
		}
		if (direction == Vector2i.right)
		{
			return right;
		}
		return null;
	}

	private Vector2i[] GetStraightConnections()
	{
		if (direction == Vector2i.up || direction == Vector2i.down)
		{
			return upDown;
		}
		if (direction == Vector2i.right || direction == Vector2i.left)
		{
			return leftRight;
		}
		return null;
	}
}
