/*
 * Places a train car along an ordered list of pieces. Distance is measured in pieces, and rounding
 * picks the piece the car is on. UpdatePieceTransform combines three things: a position from
 * GetPositionAlong, a heading from samples half a piece to either side, and a scale that shrinks
 * the car inside portals. GetDirection(int) gives the travel direction at each index, and a
 * wormhole's twin is where the path resumes.
 */
using UnityEngine;
using System.Collections.Generic;

public class TrainPath
{
	List<Piece> pieces;
	public TrainPath(List<Piece> pieces)
	{
		this.pieces = pieces;
	}
	public int Length
	{
		get
		{
			return pieces.Count - 1;
		}
	}
	public Vector2i GetPosition(float distance)
	{
		if (pieces.Count == 0)
		{
			return Vector2i.zero;
		}
		distance = Mathf.Clamp(distance, 0f, Length);
		// Mathf.RoundToInt sends halves to the even integer, so 2.5 picks piece 2 and 3.5 picks
		// piece 4.
		int i = Mathf.RoundToInt(distance);
		return pieces[i].position;
	}
	public Vector2i GetDirection(float distance)
	{
		distance = Mathf.Clamp(distance, 0f, Length);
		int i = Mathf.RoundToInt(distance);
		return GetDirection(i);
	}
	Piece GetPiece(float distance)
	{
		distance = Mathf.Clamp(distance, 0f, Length);
		int i = Mathf.RoundToInt(distance);
		return pieces[i];
	}
	Vector3 GetTransformPosition(float distance)
	{
		if (pieces.Count < 2)
		{
			return Vector3.zero;
		}
		distance = Mathf.Clamp(distance, 0f, Length);
		int index = Mathf.RoundToInt(distance);
		Vector2i direction = GetDirection(index);
		// This is the offset from the chosen piece and always lies within [-0.5, 0.5]: 2.3 gives
		// piece 2 at +0.3, and 2.7 gives piece 3 at -0.3.
		float subdistance = distance - index;
		return GetPositionAlong(pieces[index], direction, subdistance);
	}
	Quaternion GetTransformRotation(float distance)
	{
		float p1_distance = distance + 0.5f;
		int p1_index = Mathf.RoundToInt(p1_distance);
		Piece p1 = GetPiece(p1_distance);
		Vector3 p1_position;
		// A look-ahead that lands on a wormhole is replaced by the point one piece further, moved
		// from the next piece's origin to the wormhole's, so both samples stay on the entrance
		// side.
		if (p1 is Wormhole)
		{
			Wormhole p1_wormhole = p1 as Wormhole;
			Piece p2 = GetPiece(p1_index + 1);
			if (p1_wormhole != p2)
			{
				p1_position = GetTransformPosition(p1_distance + 1) - p2.transform.localPosition + p1_wormhole.transform.localPosition;
			}
			else
			{
				Vector2i direction = GetDirection(p1_index);
				p1_position = p1_wormhole.transform.localPosition + direction.ToVector3();
			}
		}
		else
		{
			p1_position = GetTransformPosition(p1_distance);
		}
		float p2_distance = distance - 0.5f;
		int p2_index = Mathf.RoundToInt(p2_distance);
		Piece p2_piece = GetPiece(p2_distance);
		Vector3 p2_position;
		// Likewise, a look-behind that lands on a wormhole is moved from the previous piece onto
		// the twin, which is the exit side.
		if (p2_piece is Wormhole)
		{
			Wormhole p2_wormhole = p2_piece as Wormhole;
			Piece p0 = GetPiece(p2_index - 1);
			p2_position = GetTransformPosition(p2_distance - 1) - p0.transform.localPosition + p2_wormhole.Twin.transform.localPosition;
		}
		else
		{
			p2_position = GetTransformPosition(p2_distance);
		}
		Vector3 forward = Vector3.Normalize(p1_position - p2_position);
		return Quaternion.LookRotation(forward, Vector3.up);
	}
	Vector3 GetTransformScale(float distance)
	{
		if (pieces.Count < 2)
		{
			return Vector3.one;
		}
		distance = Mathf.Clamp(distance, 0f, Length);
		int index = Mathf.RoundToInt(distance);
		float subdistance = distance - index;
		Piece piece = pieces[index];
		if (piece is Wormhole)
		{
			// At subdistance ±0.25, x = z = 0.5 and y = 1 - 0.5^6 ≈ 0.98; all three reach 0 at the
			// centre.
			float x = Mathf.Abs(subdistance / 0.5f);
			float y = 1f - Mathf.Pow(1f - Mathf.Abs(subdistance / 0.5f), 6f);
			return new Vector3(x, y, x);
		}
		else
		{
			return Vector3.one;
		}
	}
	public void UpdatePieceTransform(Piece piece, float distance)
	{
		piece.transform.localPosition = GetTransformPosition(distance);
		piece.transform.localRotation = GetTransformRotation(distance);
		piece.transform.localScale = GetTransformScale(distance);
	}
	Vector3 GetPositionAlong(Piece piece, Vector2i direction, float subdistance)
	{
		if (piece is Track)
		{
			Track track = piece as Track;
			return track.GetPositionAlong(direction, subdistance);
		}
		else if (piece is Wormhole)
		{
			Wormhole wormhole = piece as Wormhole;
			// The car dips to y = -1 at subdistance 0 and is back at 0 by ±0.5; along the
			// direction it sits half a piece before the wormhole at -0.5 and half a piece past the
			// twin at +0.5.
			Vector3 bezier_point = new Vector3(0, -Mathf.Pow(1f - Mathf.Abs(subdistance / 0.5f), 2f), 0);
			Vector3 offset = direction.ToVector3() * 0.5f * Mathf.Pow(subdistance / 0.5f, 2f) * Mathf.Sign(subdistance) + bezier_point;
			if (subdistance < 0)
			{
				return wormhole.transform.localPosition + offset;
			}
			else
			{
				return wormhole.Twin.transform.localPosition + offset;
			}
		}
		else
		{
			return piece.transform.position;
		}
	}

	Vector2i GetDirection(int index)
	{
		// Index 0 has no predecessor, so the step from the first piece to the second is used; a
		// single piece yields zero.
		if (index == 0)
		{
			if (pieces.Count > 1)
			{
				return pieces[1].position - pieces[0].position;
			}
		}
		else if (pieces.Count > index)
		{
			Piece p = pieces[index];
			Piece last = pieces[index - 1];
			if (p is Track)
			{
				Track track = p as Track;
				if (last is Wormhole)
				{
					Wormhole wormhole = last as Wormhole;
					last = wormhole.Twin;
				}
				return track.GetOtherConnection(last.position - p.position);
			}
			else if (p is Wormhole)
			{
				return p.position - last.position;
			}
		}

		return Vector2i.zero;
	}
}
