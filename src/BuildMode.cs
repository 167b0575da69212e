/// <summary>
/// States of a build interaction, numbered 0 to 3; with no access modifier it is internal to its
/// assembly.
/// </summary>
enum BuildMode
{
	None,
	Detect,
	RemovingFromMiddle,
	DraggingElsewhere,
}
