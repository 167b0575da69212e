/*
 * Integer tile position or offset on the board, mapped to the world's x–z plane with tile y
 * running along -z. Values compare by their two fields through the operators, Equals and
 * GetHashCode, and Rotate with the four cardinal constants gives a tile's neighbours.
 */
using System;
using UnityEngine;

[Serializable]
public struct Vector2i
{
    public int x;
    public int y;

    public static readonly Vector2i zero = new Vector2i(0, 0);
    public static readonly Vector2i up = new Vector2i(0, -1);
    public static readonly Vector2i down = new Vector2i(0, 1);
    public static readonly Vector2i left = new Vector2i(-1, 0);
    public static readonly Vector2i right = new Vector2i(1, 0);
    public static readonly Vector2i[] fourCardinals = new Vector2i[] { up, down, left, right };

    public Vector2i(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    // Tile y grows toward -z, so up (0, -1) points along +z.
    public static Vector2i FromVector3(Vector3 v)
    {
        // Rounds to the nearest tile: the world point (2.4, 0, -3.6) gives (2, 4).
        return new Vector2i(Mathf.RoundToInt(v.x), Mathf.RoundToInt(-v.z));
    }

    public Vector3 ToVector3()
    {
        return new Vector3(x, 0f, -y);
    }

    // n quarter turns anticlockwise seen from above: up, left, down, right.
    public Vector2i Rotate(int n)
    {
        Vector2i result = this;
        // Brings n into 0..3 even when it is negative: n = -1 gives ((-1 % 4) + 4) % 4 = 3
        // anticlockwise turns, which is one clockwise turn.
        for (int i = ((n % 4) + 4) % 4; i > 0; i--)
        {
            result = new Vector2i(result.y, -result.x);
        }
        return result;
    }

    public bool IsCardinal()
    {
        // True only for the four unit steps; zero and the diagonals give false.
        return Math.Abs(x) + Math.Abs(y) == 1;
    }

    public bool IsDiagonal()
    {
        return Math.Abs(x) == 1 && Math.Abs(y) == 1;
    }

    public static Vector2i operator +(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x + b.x, a.y + b.y);
    }

    public static Vector2i operator -(Vector2i a, Vector2i b)
    {
        return new Vector2i(a.x - b.x, a.y - b.y);
    }

    public static Vector2i operator -(Vector2i a)
    {
        return new Vector2i(-a.x, -a.y);
    }

    public static Vector2i operator *(Vector2i a, int n)
    {
        return new Vector2i(a.x * n, a.y * n);
    }

    public static bool operator ==(Vector2i a, Vector2i b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Vector2i a, Vector2i b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Vector2i && this == (Vector2i)obj;
    }

    public override int GetHashCode()
    {
        // Equal vectors hash equally, and the factor keeps swapped pairs apart: (1, 2) gives 397 ^
        // 2 = 399, while (2, 1) gives 794 ^ 1 = 795.
        return x * 397 ^ y;
    }

    public override string ToString()
    {
        return "(" + x + ", " + y + ")";
    }
}
