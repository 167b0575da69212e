/// <summary>
/// Records in one byte whether a piece was Added (0) or Removed (1).
/// </summary>
internal enum PieceAction : byte
{
	Added,
	Removed,
}
