/*
 * Only on mobile, takes pointer events that land on this object's hitbox and replays them on the
 * nearest usable Selectable found by a 2D physics point query. Pointer down records the chosen
 * Selectable per pointer id in held, and drag and potential-drag events go to that entry. Pointer
 * up removes the entry and stores the Selectable in up, which the next click consumes and clears.
 * The order down, up, click matters, because a click reaches only a Selectable that a preceding up
 * recorded.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;


/// <summary>
/// On mobile platforms, catches pointer events on an outer hitbox and forwards them
/// to the closest interactable Selectable whose collider lies under the pointer.
/// Pointer down, pointer up, click, drag and initialize potential drag events are passed on.
/// </summary>
public class HandleSelectableOuterHitbox : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler, IDragHandler, IInitializePotentialDragHandler {

	/// <summary>
	/// Maps each pointer id to the Selectable that got its pointer down, so simultaneous touches
	/// are tracked separately; it is recreated empty on every enable.
	/// </summary>
	Dictionary<int, Selectable> held;
	/// <summary>
	/// Last released Selectable, kept until a click uses it; an up from an untracked pointer clears
	/// it.
	/// </summary>
	Selectable up;

	/// <summary>
	/// True in the window between a forwarded release and the click that consumes it.
	/// </summary>
	public bool HasStolenFocus {
		get { return this.up != null; }
	}


	void Awake() {
		// Disabling here stops the event system from delivering pointer events to this component
		// on non-mobile platforms.
		if ( !Application.isMobilePlatform )
			this.enabled = false;
	}

	void OnEnable() { 
		this.held = new Dictionary<int, Selectable>();
	}

	public void OnPointerDown( PointerEventData eventData ) {
		Selectable pointed = this.GetSelectableUnderPointer( eventData );
		if ( pointed ) {
			// Enter is sent before down so the target sees the same sequence as a direct touch.
			pointed.OnPointerEnter( eventData );
			pointed.OnPointerDown( eventData );
			// A repeated down for the same pointer id overwrites the earlier entry.
			this.held[eventData.pointerId] = pointed;
		}
	}

	public void OnPointerUp( PointerEventData eventData ) {
		if ( this.held.ContainsKey( eventData.pointerId ) ) {
			Selectable s = this.held[eventData.pointerId];
			s.OnPointerUp( eventData );
			s.OnPointerExit( eventData );
			this.held.Remove( eventData.pointerId );
			this.up = s;
        }
		else {
			this.up = null;
		}
	}

	public void OnPointerClick( PointerEventData eventData ) {
		Selectable s = this.up;
		if ( s ) {
			if ( s is IPointerClickHandler ) {
				IPointerClickHandler click = s as IPointerClickHandler;
				click.OnPointerClick( eventData );
			}

			this.up = null;
		}
	}

	public void OnDrag( PointerEventData eventData ) {
		if ( this.held.ContainsKey( eventData.pointerId ) ) {
			Selectable s = this.held[eventData.pointerId];
			if ( s is IDragHandler ) {
				IDragHandler drag = s as IDragHandler;
				drag.OnDrag( eventData );
            }
        }
	}

	public void OnInitializePotentialDrag( PointerEventData eventData ) {
		if ( this.held.ContainsKey( eventData.pointerId ) ) {
			Selectable s = this.held[eventData.pointerId];
			if ( s is IInitializePotentialDragHandler ) {
				IInitializePotentialDragHandler init = s as IInitializePotentialDragHandler;
				init.OnInitializePotentialDrag( eventData );
			}
		}
	}

	Selectable GetSelectableUnderPointer( PointerEventData eventData ) {
		float distanceFromTarget = float.PositiveInfinity;
		Selectable closestSelectable = null;

		// Only colliders on the layers in the fixed mask count; a parent Selectable is searched
		// for each hit.
		foreach ( Collider2D c in Physics2D.OverlapPointAll( eventData.position, 2048 ) ) {

			Selectable selectable = c.GetComponentInParent<Selectable>();

			if ( selectable ) {
				// Skip selectables that cannot currently be used
				if ( !selectable.isActiveAndEnabled || !selectable.IsInteractable() )
					continue;

				// Adjust the distance for the scale of the selectable's transform
				float distance = ( eventData.position - ( Vector2 ) selectable.transform.position ).magnitude / 
								 selectable.transform.localScale.x;

				// Distance is divided by localScale.x, so a target 100 units away at scale 2
				// scores 50 and beats one 60 away at scale 1; on ties the first hit wins.
				if ( distance < distanceFromTarget ) {
					distanceFromTarget = distance;
					closestSelectable = selectable;
				}
			}
		}
		
		// Null when no hit collider has a usable Selectable, in which case down is ignored.
		return closestSelectable; 
    }

}
