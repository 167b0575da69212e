/*
 * Drives a finger indicator that fades in, sweeps from the active track toward the tile beyond the
 * inner exit, and fades out, repeating in a loop. Animate writes the shared position field, and
 * UpdateFingerIndicatorPosition projects that position to screen space every frame. Each Update,
 * AutoHide asks ShouldBeVisible whether to show the indicator and restarts Animate whenever the
 * indicator reappears. Level reset, undo and redo also restart the animation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class SwipeTutorial : MonoBehaviour
{
	public Build build;
	public Level level;

	public Simulator simulator;

	public Image fingerIndicator;

	public float durationPerTile;
	public float maxLength;
	public float pause;

	public float delayAfterDrawingTrack;

	private FatController controller;
	private bool fingerWasDown;
	private bool delayingAfterTrackDrawn;
	private bool hasWaitedForTrackToBeDrawn;
	private float fingerLiftedTime;

	private Vector2i exit;
	private Vector3 position;

	void OnEnable() {
		level.onReset.AddListener(this.OnLevelStateChange);
		level.onUndo.AddListener(this.OnLevelStateChange);
		level.onRedo.AddListener(this.OnLevelStateChange);
	}

	void OnDisable() {
		level.onReset.RemoveListener(this.OnLevelStateChange);
		level.onUndo.RemoveListener(this.OnLevelStateChange);
		level.onRedo.RemoveListener(this.OnLevelStateChange);
	}

	void Start()
	{
		controller = FindObjectOfType<FatController>();

		// The inner entry door sets the starting position. The target is the tile one step past
		// the inner exit door, along its direction.
		foreach (var door in level.GetPieces<Door>())
		{
			if (door.Type == DoorType.InnerEntry) {
				this.position = door.position.ToVector3();
			} else
			if (door.Type == DoorType.InnerExit) {
				this.exit = door.position + door.direction;
			}
		}

		StartCoroutine("Animate");
		StartCoroutine("UpdateFingerIndicatorPosition");
	}

	void Update()
	{
		AutoHide();
	}

	void OnLevelStateChange() {
		if (ShouldBeVisible()) {
			StopCoroutine("Animate");
			StartCoroutine("Animate");
		}
	}

	/// <summary>
	/// Updates the drawing-delay flags as a side effect, so every call moves that state forward.
	/// </summary>
	bool ShouldBeVisible()
	{
		if (build.FingerIsDown)
		{
			fingerWasDown = true;
			return false;
		}

		// After the finger is first lifted with more than two tracks placed, the indicator stays
		// hidden for delayAfterDrawingTrack seconds. This delay happens only once.
		if (fingerWasDown && !hasWaitedForTrackToBeDrawn)
		{
			fingerWasDown = false;

			if (level.GetPieces<Track>().Count > 2)
			{
				fingerLiftedTime = Time.time;
				delayingAfterTrackDrawn = true;
			}
		}

		if (delayingAfterTrackDrawn)
		{
			if (Time.time - fingerLiftedTime < delayAfterDrawingTrack)
			{
				return false;
			}
			else
			{
				delayingAfterTrackDrawn = false;
				hasWaitedForTrackToBeDrawn = true;
			}
		}

		if (controller.Transitioning)
		{
			return false;
		}

		if (!simulator.Ready)
		{
			return false;
		}

		if (Input.GetButton("Horizontal") || Input.GetButton("Vertical"))
		{
			return false;
		}

		return true;
	}

	void AutoHide()
	{
		var shouldBeVisible = ShouldBeVisible();
		if (fingerIndicator.gameObject.activeSelf != shouldBeVisible)
		{
			fingerIndicator.gameObject.SetActive(shouldBeVisible);
			if (shouldBeVisible)
			{
				StopCoroutine("Animate");
				StartCoroutine("Animate");
			}
			else
			{
				StopCoroutine("Animate");
			}
		}
	}

	IEnumerator Animate()
	{
		fingerIndicator.CrossFadeAlpha(0, 0, true);

		yield return new WaitForSecondsRealtime(pause);

		// Nothing is shown when the active track is already at the target or sits on a door.
		if (build.ActiveTrack == exit || level.GetPieceAt<Door>(build.ActiveTrack)) {
			yield break;
		}

		var start = build.ActiveTrack.ToVector3();
		// Example: with the target 6 tiles away, maxLength 3 and durationPerTile 0.5, the sweep
		// covers 3 tiles in 1.5 seconds.
		var offset = Vector3.ClampMagnitude(exit.ToVector3() - start, maxLength);
		var end = start + offset;

		var duration = durationPerTile * offset.magnitude;

		while (enabled) {
			position = start;
			fingerIndicator.CrossFadeAlpha(1, pause, true);
			yield return new WaitForSecondsRealtime(pause);

			float time = 0;
			while (time < duration) {
				time += Time.unscaledDeltaTime;
				var t = Mathf.Clamp01(time / duration);
				// Squaring t makes the sweep start slowly and speed up. Unscaled time keeps the
				// sweep running even when timeScale is 0.
				position = Vector3.Lerp(start, end, t*t);
				yield return null;
			}

			position = end;
			fingerIndicator.CrossFadeAlpha(0, pause, true);
			yield return new WaitForSecondsRealtime(pause*2);
		}
	}

	IEnumerator UpdateFingerIndicatorPosition()
	{
		while (enabled)
		{
			// position is local to the level container, so it goes to world space first and then
			// to screen space through the main camera.
			var worldPosition = this.level.container.transform.TransformPoint(this.position);
			var screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
			fingerIndicator.transform.position = screenPosition;

			yield return null;
		}
	}
}
