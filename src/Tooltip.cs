/*
 * Shows a tooltip CanvasGroup while the pointer hovers an interactable Selectable, and fades it
 * out on exit. On mobile platforms the component disables itself. The static onFocus event is
 * shared by every tooltip, so showing one instantly hides all the others.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using System.Collections;

public class Tooltip : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler {
    private class TooltipFocusEvent : UnityEvent<Tooltip>
    {
    }

	private const float fadeOutTime = 0.3f;

	static TooltipFocusEvent onFocus = new TooltipFocusEvent();

	public CanvasGroup group;
	private bool over, visible;
	private Coroutine fadeOut;
	private Selectable selectable;

	void Awake()
	{
		if (Application.isMobilePlatform) {
			enabled = false;
		}
	}

	void OnEnable() {
		selectable = GetComponent<Selectable>();
		over = false;
		visible = false;

		group.gameObject.SetActive(true);
		group.alpha = 0;

		onFocus.AddListener(this.OnFocus);
	}

	void OnDisable() {
		onFocus.RemoveListener(this.OnFocus);
	}

	void LateUpdate() {
		if (group.alpha != 0) {
			// Counter-scales the tooltip so it keeps its size while this object is scaled. For
			// example, a scale of 0.5 gives the tooltip a scale of 2. Max prevents dividing by
			// zero.
			group.transform.localScale = new Vector3(
				1/Mathf.Max(0.00001f, transform.localScale.x),
				1/Mathf.Max(0.00001f, transform.localScale.y),
				1/Mathf.Max(0.00001f, transform.localScale.z));
		}
		// Keeps visibility in step with interactable changes that happen while the pointer stays
		// over the object.
		if (visible) {
			if (!selectable.interactable) {
				Hide();
			}
		} else {
			if (selectable.interactable && over) {
				Show();
			}
		}
	}

	void OnFocus(Tooltip tooltip) {
		if (tooltip != this) {
			HideImmediately();
		}
	}

	void Show() {
		if (visible) {
			return;
		}
		StopFadeOut();
		group.alpha = 1;
		visible = true;
		// Invoked after visible is set, and each listener ignores itself, so only the other
		// tooltips hide.
		onFocus.Invoke(this);
	}

	void Hide() {
		if (!visible) {
			return;
		}
		// Stopping any running fade first ensures that only one fade coroutine writes alpha.
		StopFadeOut();
		StartFadeOut();
		visible = false;
	}

	void HideImmediately() {
		StopFadeOut();
		group.alpha = 0;
		visible = false;
	}

	public void OnPointerEnter(PointerEventData eventData) {
		// Hovering during a drag does not count.
		if (eventData.dragging) {
			return;
		}

		over = true;
		if (selectable.interactable) {
			Show();
		}
	}

    public void OnPointerExit(PointerEventData eventData)
    {
		over = false;
		Hide();
    }

	void StartFadeOut() {
		fadeOut = StartCoroutine(FadeOut());
	}

	void StopFadeOut() {
		if (fadeOut != null)
		{
			StopCoroutine(fadeOut);
			fadeOut = null;
		}
	}

	IEnumerator FadeOut() {
		float elapsed = 0;
		while (elapsed < fadeOutTime) {
			elapsed += Time.unscaledDeltaTime;
			group.alpha = Easing.Cubic.Out(1 - elapsed/fadeOutTime);
			yield return null;
		}
		fadeOut = null;
	}
}
