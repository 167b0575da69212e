/*
 * Scales the EventSystem drag threshold from a 96 dpi reference to the screen's dpi once at Awake,
 * e.g. 10 at 288 dpi becomes 30.
 */
using UnityEngine;
using UnityEngine.EventSystems;

[RequireComponent(typeof(EventSystem))]
public class SetDragThresholdByDPI : MonoBehaviour {
	public int dragThresholdAt96dpi;

	private void Awake() {
		EventSystem eventSystem = GetComponent<EventSystem>();
		// Screen.dpi reports 0 when unknown, so 96 is used and the threshold stays unchanged.
		eventSystem.pixelDragThreshold = Mathf.RoundToInt(dragThresholdAt96dpi * (Screen.dpi > 0 ? Screen.dpi : 96.0f) / 96.0f);
	}
}
