/*
 * Turns a press that starts on this button into a build drag. Pointer down only records the event.
 * When the pointer leaves while still held, the recorded press is replayed to Build. Later drag
 * and release events are then forwarded to it. A press released inside the button never reaches
 * Build.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DragFromButton : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    private Build build;
    private PointerEventData clickEvent;
    /// <summary>
    /// This is true only between leaving the button while held and releasing. It gates the
    /// forwarding of drag and pointer-up events.
    /// </summary>
    private bool working = false;
    private bool down = false;

    private void Start()
    {
        build = FindObjectOfType<Build>();
    }

    #region IBeginDragHandler implementation
    public void OnBeginDrag(PointerEventData eventData) { }
    #endregion

    #region IDragHandler implementation
    public void OnDrag(PointerEventData eventData)
    {
        if (working)
        {
            build.OnDrag(eventData);
        }
    }
    #endregion

    #region IEndDragHandler implementation
    public void OnEndDrag(PointerEventData eventData) { }
    #endregion

    #region IPointerDownHandler implementation
    public void OnPointerDown(PointerEventData eventData)
    {
        down = true;
        // The original press event is kept so that Build sees the press data from pointer down
        // rather than from the exit.
        clickEvent = eventData;
    }
    #endregion

    #region IPointerUpHandler implementation
    public void OnPointerUp(PointerEventData eventData)
    {
        if (working)
        {
            build.OnPointerUp(eventData);
        }

        down = false;
        // Both flags reset on every release, so the next press starts a fresh sequence.
        working = false;
    }
    #endregion
    
    #region IPointerExitHandler implementation
    public void OnPointerExit(PointerEventData eventData)
    {
        if (down)
        {
            working = true;
            // The drag only hands over once the pointer has left the button, so small movements
            // inside it do not start a build.
            build.OnPointerDown(clickEvent);
        }
    }
    #endregion
}
