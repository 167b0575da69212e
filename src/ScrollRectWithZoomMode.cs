/// <summary>
/// The current gesture of a zoomable scroll view: none, panning or zooming.
/// </summary>
enum ScrollRectWithZoomMode
{
	None,
	Panning,
	Zooming
}
