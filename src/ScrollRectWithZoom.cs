/*
 * Adds pinch zoom and mouse-wheel zoom to a Unity ScrollRect while keeping its own panning. The
 * first left-button drag enters Panning and is passed to the base class. A second drag during
 * panning enters Zooming, where OnDrag tracks both pointers and OnZoom rescales and moves the
 * content around their midpoint. Lifting one finger resumes panning with the other. The field
 * scale holds the logical zoom, which may overshoot the range mid-pinch, and LateUpdate applies a
 * rubber-banded copy of it to content through SyncScale. Wheel zoom and ZoomTo run as coroutines
 * held in transition, which suspends the base LateUpdate and is stopped by any new pointer press.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using DG.Tweening;

public class ScrollRectWithZoom : ScrollRect {
	/// <summary>
	/// Carries the scale, clamped to the allowed range, once a pinch or wheel zoom has settled.
	/// </summary>
	[System.Serializable] public class ZoomEvent : UnityEvent<float> {};

	public float minimumScale = 1.0f;
	public float maximumScale = 2.0f;
	/// <summary>
	/// Logical zoom level, set to minimumScale in Awake; a pinch can push it below minimumScale or
	/// above maximumScale until OnEndZoom tweens it back.
	/// </summary>
	public float scale;
	public ZoomEvent onEndZoom;
	public float scrollDuration = 0.5f;

	private ScrollRectWithZoomMode mode;
	private IEnumerator transition;

	private int firstPointerId;
	private int secondPointerId;

	private PointerEventData firstPointerEventData;
	private PointerEventData secondPointerEventData;

	private Vector2 firstPosition;
	private Vector2 secondPosition;
	private Vector2 midpoint;

	private Vector2 initialFirstPosition;
	private Vector2 initialSecondPosition;
	private Vector2 initialMidpoint;

	private float initialDistance;
	private float initialScale;

	private bool dragging;

	/// <summary>
	/// Ratio from the current scale to the pending wheel target; it is kept across notches so that
	/// repeated notches in one direction compound, and reset to 1 when the direction flips.
	/// </summary>
	private float scaleDelta;

	protected override void Awake() {
		base.Awake();

		mode = ScrollRectWithZoomMode.None;
		scale = minimumScale;
		scaleDelta = 1.0f;
		onEndZoom = onEndZoom ?? new ZoomEvent();
	}

	protected override void OnEnable() {
		base.OnEnable();
		dragging = false;
	}

	protected override void OnDisable() {
		base.OnDisable();
		dragging = false;
	}

	/// <summary>
	/// Ends any pinch before panning so that mode is back to None after a pause, and the
	/// out-of-range scale starts tweening back.
	/// </summary>
	private void OnApplicationPause(bool pause) {
		// Simulate an end drag when the application pauses.
		if (pause) {
			dragging = false;

			// Dummy event data.
			PointerEventData eventData = new PointerEventData(EventSystem.current);
			eventData.button = PointerEventData.InputButton.Left;

			switch (mode) {
			case ScrollRectWithZoomMode.Panning:
				OnEndPan(eventData);
				break;
			case ScrollRectWithZoomMode.Zooming:
				OnEndZoom(eventData);
				OnEndPan(eventData);
				break;
			}
		}
	}

	public override void OnInitializePotentialDrag(PointerEventData eventData) {
		base.OnInitializePotentialDrag(eventData);

		// Calm everything down.
		StopTransition();
	}

	/// <summary>
	/// A drag that begins while already Zooming, such as a third finger, matches no case and is
	/// ignored.
	/// </summary>
	public override void OnBeginDrag(PointerEventData eventData) {
		if (eventData.button != PointerEventData.InputButton.Left) {
			return;
		}

		switch (mode) {
		case ScrollRectWithZoomMode.None:
			OnBeginPan(eventData);
			break;
		case ScrollRectWithZoomMode.Panning:
			OnBeginZoom(eventData);
			break;
		}
	}

	private void OnBeginPan(PointerEventData eventData) {
		mode = ScrollRectWithZoomMode.Panning;

		firstPointerId = eventData.pointerId;
		firstPointerEventData = eventData;
		firstPosition = eventData.position;

		dragging = true;

		// Base class handles state from here.
		base.OnBeginDrag(eventData);
	}

	/// <summary>
	/// Positions are in screen space, but the midpoint is stored in content-local space, so OnZoom
	/// can map that content point back under the fingers at any new scale.
	/// </summary>
	private void OnBeginZoom(PointerEventData eventData) {
		mode = ScrollRectWithZoomMode.Zooming;

		secondPointerId = eventData.pointerId;
		secondPointerEventData = eventData;

		// Do not override the position after base.OnBeginDrag()
		// or visible drag behavior with multiple touch points
		// can occur.
		initialFirstPosition = firstPosition;
		initialSecondPosition = eventData.position;
		secondPosition = initialSecondPosition;

		// Store the initial distance between the fingers.
		initialDistance = Vector2.Distance(initialFirstPosition, initialSecondPosition);

		// Store the initial zoom amount.
		initialScale = scale;

		// Store the initial point between the fingers, relative to
		// the content.
		initialMidpoint = content.InverseTransformPoint((initialFirstPosition + initialSecondPosition) / 2.0f);
	}

	/// <summary>
	/// Releasing either pinch finger restarts base panning from the other finger's latest event
	/// data before the zoom is settled; a release from an untracked pointer leaves the pinch
	/// running.
	/// </summary>
	public override void OnEndDrag(PointerEventData eventData) {
		if (eventData.button != PointerEventData.InputButton.Left) {
			return;
		}

		dragging = false;

		switch (mode) {
		case ScrollRectWithZoomMode.Panning:
			OnEndPan(eventData);
			break;
		case ScrollRectWithZoomMode.Zooming:
			// Do not return to panning mode until
			// the user releases all fingers.
			if (eventData.pointerId == firstPointerId) {
				OnBeginPan(secondPointerEventData);
			} else if (eventData.pointerId == secondPointerId) {
				OnBeginPan(firstPointerEventData);
			} else {
				break;
			}

			OnEndZoom(eventData);
			break;
		}
	}

	private void OnEndPan(PointerEventData eventData) {
		mode = ScrollRectWithZoomMode.None;

		// Base class handles state from here.
		base.OnEndDrag(eventData);
	}

	/// <summary>
	/// The scale tween takes 0.5 s, yet listeners get the clamped value at once, e.g. scale 0.8
	/// with minimum 1 tweens to 1 and invokes with 1 immediately; StopMovement cancels inertia so
	/// it does not carry content away during the tween.
	/// </summary>
	private void OnEndZoom(PointerEventData eventData) {
		if (scale < minimumScale) {
			DOTween.To(() => scale, x => scale = x, minimumScale, 0.5f).SetEase(Ease.OutCubic);
			StopMovement();
		} else if (scale > maximumScale) {
			DOTween.To(() => scale, x => scale = x, maximumScale, 0.5f).SetEase(Ease.OutCubic);
			StopMovement();
		}

		onEndZoom.Invoke(Mathf.Clamp(scale, minimumScale, maximumScale));
	}

	/// <summary>
	/// Pointer ids are matched first so both stored positions stay current whatever mode is active;
	/// OnZoom reads them rather than the event it is passed.
	/// </summary>
	public override void OnDrag(PointerEventData eventData) {
		if (eventData.button != PointerEventData.InputButton.Left) {
			return;
		}

		if (eventData.pointerId == firstPointerId) {
			firstPosition = eventData.position;
			firstPointerEventData = eventData;
		} else if (eventData.pointerId == secondPointerId) {
			secondPosition = eventData.position;
			secondPointerEventData = eventData;
		}

		switch (mode) {
		case ScrollRectWithZoomMode.Panning:
			// Base class handles state from here.
			base.OnDrag(eventData);
			break;
		case ScrollRectWithZoomMode.Zooming:
			OnZoom(eventData);
			break;
		}
	}

	/// <summary>
	/// Zoom follows finger spread, e.g. initialScale 1 with fingers 100 px apart at the start and
	/// 150 px now gives scale 1.5.
	/// </summary>
	private void OnZoom(PointerEventData eventData) {
		float distance = Vector2.Distance(firstPosition, secondPosition);
		scale = initialScale * distance / initialDistance;

		midpoint = (firstPosition + secondPosition) / 2 - viewport.rect.size / 2;
		// Places content so that the content-local point first under the fingers sits under their
		// current midpoint, measured from the viewport centre.
		content.anchoredPosition = midpoint - initialMidpoint * StretchScale(scale);

		SyncScale();

		// Try to stay within bounds.
		Vector2 offset = content.anchoredPosition;
		Vector2 overlap = GetOverlap(offset, scale);

		// Where content passes an edge by e, offset ends at the edge plus RubberDelta(e), e.g. 100
		// px past a 1000 px view shows as about 52 px, giving the elastic pull.
		for (int axis = 0; axis < 2; ++axis) {
			if (overlap[axis] != 0.0f) {
				offset[axis] += overlap[axis] - RubberDelta(overlap[axis], viewRect.rect.size[axis]);
			}
		}

		content.anchoredPosition = offset;
	}

	/// <summary>
	/// Builds a target offset and scale for one wheel notch and animates there with
	/// ScaleDeltaTransition instead of jumping.
	/// </summary>
	public override void OnScroll(PointerEventData data) {
		int direction = (int)Mathf.Sign(data.scrollDelta.y);

		// Get the mouse position relative to the content, before applying
		// the scale delta.
		Vector2 position = content.InverseTransformPoint(Input.mousePosition);

		// Reinitialize the scale delta if required.
		if ((direction > 0) != (scaleDelta > 1.0f)) {
			scaleDelta = 1.0f;
		}

		// Don't reach for the exponent smoothly; we are mimicking a
		// discrete scroll wheel.
		scaleDelta *= 1.0f + direction * scrollSensitivity;

		// Cap the scroll delta, without regard for the exponent.
		scaleDelta = Mathf.Clamp(scale * scaleDelta, minimumScale, maximumScale) / scale;

		// Cursor offset from the center of the viewport.
		Vector2 offset = (Vector2)Input.mousePosition - viewport.rect.size / 2;

		// For wheel interation, [adjusted position] = [current offset] - ([cursor offset based on initial touch] * [scale delta]).
		Vector2 delta = offset - position * scale * scaleDelta;

		StopMovement();
		StopTransition();
		StartTransition(ScaleDeltaTransition(
			delta + GetOverlap(delta, scale * scaleDelta),
			scrollDuration
		));
	}

	/// <summary>
	/// finalScale is read from scaleDelta when the coroutine starts, which StartCoroutine does at
	/// once. Unscaled time keeps it running when timeScale is 0.
	/// </summary>
	private IEnumerator ScaleDeltaTransition(Vector2 finalOffset, float duration) {
		float elapsed = 0.0f;

		Vector2 initialOffset = content.anchoredPosition;
		float initialScale = scale;
		float finalScale = initialScale * scaleDelta;

		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;

			float t = Easing.Cubic.Out(elapsed / duration);
			content.anchoredPosition = Vector2.Lerp(initialOffset, finalOffset, t);
			scale = Mathf.Lerp(initialScale, finalScale, t);

			// Prevent the image from moving beyond the edge when scale is
			// clamped to the edge of the defined range.
			scaleDelta = finalScale / scale;

			yield return null;
		}

		// Just in case.
		content.anchoredPosition = finalOffset;
		scale = finalScale;

		onEndZoom.Invoke(Mathf.Clamp(scale, minimumScale, maximumScale));

		// Clearing transition lets LateUpdate resume the base class's own movement.
		transition = null;
	}

	/// <summary>
	/// Skipping base.LateUpdate during a transition stops the base elasticity and inertia from
	/// fighting the coroutine's writes to anchoredPosition. SyncScale runs every frame, so scale
	/// changes from pinches, coroutines and DOTween tweens all reach content.
	/// </summary>
	protected override void LateUpdate() {
		// Do not do some things during the transition.
		if (transition == null) {
			base.LateUpdate();
		}

		SyncScale();
	}

	/// <summary>
	/// Writes the rubber-banded scale to x and y of content.localScale and leaves z at 1.
	/// </summary>
	public void SyncScale() {
		float synced = StretchScale(scale);
		content.localScale = new Vector3(synced, synced, 1.0f);
	}

	/// <summary>
	/// Clamps both scale and offset before animating, so the target is always inside the allowed
	/// range and bounds.
	/// </summary>
	public void ZoomTo(Vector2 finalOffset, float finalScale, float duration) {
		StopMovement();
		StopTransition();

		float boundedScale = Mathf.Clamp(finalScale, minimumScale, maximumScale);
		Vector2 boundedOffset = finalOffset + GetOverlap(finalOffset, boundedScale);

		StartTransition(ZoomToTransition(boundedOffset, boundedScale, duration));
	}

	/// <summary>
	/// Unlike the wheel transition, this one does not invoke onEndZoom when it finishes.
	/// </summary>
	private IEnumerator ZoomToTransition(Vector2 finalOffset, float finalScale, float duration) {
		float elapsed = 0.0f;

		Vector2 initialOffset = content.anchoredPosition;
		float initialScale = scale;

		while (elapsed < duration) {
			elapsed += Time.unscaledDeltaTime;
			float t = Easing.Cubic.InOut(elapsed / duration);
			content.anchoredPosition = Vector2.Lerp(initialOffset, finalOffset, t);
			scale = Mathf.Lerp(initialScale, finalScale, t);
			yield return null;
		}

		// Just in case.
		content.anchoredPosition = finalOffset;
		scale = finalScale;

		transition = null;
	}

	private void StopTransition() {
		if (transition != null) {
			StopCoroutine(transition);
			transition = null;
		}
	}

	/// <summary>
	/// Stores the coroutine in the field so StopTransition and LateUpdate can see that it is
	/// running.
	/// </summary>
	private void StartTransition(IEnumerator transition) {
		StartCoroutine(this.transition = transition);
	}

	/// <summary>
	/// Same bounds test as the overload below, but it uses content's current localScale and
	/// anchoredPosition.
	/// </summary>
	private Vector2 GetOverlap() {
		var overlap = new Vector2(
			content.sizeDelta.x * content.localScale.x - viewRect.rect.width,
			content.sizeDelta.y * content.localScale.y - viewRect.rect.height
		) * 0.5f;

		var projection = Vector2.zero;

		// Normalize overlap
		overlap = Vector2.Max(Vector2.zero, overlap);

		if (Mathf.Abs(content.anchoredPosition.x) > overlap.x) {
			projection.x = (overlap.x - Mathf.Abs(content.anchoredPosition.x)) * Mathf.Sign(content.anchoredPosition.x);
		}

		if (Mathf.Abs(content.anchoredPosition.y) > overlap.y) {
			projection.y = (overlap.y - Mathf.Abs(content.anchoredPosition.y)) * Mathf.Sign(content.anchoredPosition.y);
		}

		return projection;
	}

	/// <summary>
	/// Allowed travel per axis is half of scaled content size minus view size, floored at 0; the
	/// result moves offset back to that limit, or is 0 inside it. E.g. width 1000 at scale 1.5 in a
	/// 1000 px view allows 250, so offset.x 300 gives -50.
	/// </summary>
	private Vector2 GetOverlap(Vector2 offset, float scale) {
		var overlap = new Vector2(
			content.sizeDelta.x * scale - viewRect.rect.width,
			content.sizeDelta.y * scale - viewRect.rect.height
		) * 0.5f;

		var projection = Vector2.zero;

		// Normalize overlap
		overlap = Vector2.Max(Vector2.zero, overlap);

		if (Mathf.Abs(offset.x) > overlap.x) {
			projection.x = (overlap.x - Mathf.Abs(offset.x)) * Mathf.Sign(offset.x);
		}

		if (Mathf.Abs(offset.y) > overlap.y) {
			projection.y = (overlap.y - Mathf.Abs(offset.y)) * Mathf.Sign(offset.y);
		}

		return projection;
	}

	/// <summary>
	/// Outside the range, scale is rubber-banded with a size of 1, e.g. 2.5 with maximum 2 gives 2
	/// + (1 - 1/1.275) ≈ 2.216.
	/// </summary>
	private float StretchScale(float scale) {
		if (scale < minimumScale) {
			return minimumScale + RubberDelta(scale - minimumScale, 1.0f);
		} else if (scale > maximumScale) {
			return maximumScale + RubberDelta(scale - maximumScale, 1.0f);
		}

		return scale;
	}

	/// <summary>
	/// Returns 0 for 0, keeps the sign of overStretching, and grows toward viewSize without
	/// reaching it.
	/// </summary>
	private static float RubberDelta(float overStretching, float viewSize) {
		return (1f - (1f / ((Mathf.Abs(overStretching) * 0.55f / viewSize) + 1f))) * viewSize * Mathf.Sign(overStretching);
	}

	/// <summary>
	/// True from the start of a pan until a drag ends, the app pauses, or the component is enabled
	/// or disabled.
	/// </summary>
	public bool IsDragging() {
		return dragging;
	}
}
