/*
 * Tracks whether the pointer is pressed on this object and raises onPointerDown or onPointerUp as
 * it changes; Down is reset on disable so an interrupted press does not stay true.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;

public class HoldButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {
	
	public class ButtonHeldEvent : UnityEvent { }
	public ButtonHeldEvent onPointerDown = new ButtonHeldEvent();
	public ButtonHeldEvent onPointerUp = new ButtonHeldEvent();

	bool down;

	public bool Down {
		get { return this.down; }
	}

	void Awake() {
		this.down = false;
	}

	void OnDisable() {
		this.down = false;
	}

	public void OnPointerDown( PointerEventData eventData ) {
		this.down = true;
		onPointerDown.Invoke();
	}

	public void OnPointerUp( PointerEventData eventData ) {
		this.down = false;
		onPointerUp.Invoke();
	}

}
