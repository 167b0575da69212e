/*
 * Shows whether a secret stage is solved as a monolith that is either raised with a beam or
 * buried. Once Progress has loaded, Setup chooses which stage index to check and sets the Monolith
 * and Beam to match. While enabled, the display follows the scene's Squasher: squashing its own
 * collider pins the colliders of its linked displays, and unsquashing it unpins them. Lower and
 * Warp are public animations that bury the monolith, or warp it away and drop its parent island.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Beam))]
[RequireComponent(typeof(Monolith))]
public class SecretSolutionDisplay : MonoBehaviour {
	public Sounds sounds;

	public float buriedY;
	public float raisedY;

	public float dropDuration;
	public Vector3 dropPositionOffset;
	public Vector3 dropAnglesOffset;

	public Material buriedMaterial;

	// The second index is used once the final level has been completed
	// with two monoliths; the first index is used otherwise.
	[FormerlySerializedAs("index")] public int firstStageIndex;
	public int secondStageIndex;

	/// <summary>
	/// May list this display itself; OnEnable skips it.
	/// </summary>
	public SecretSolutionDisplay[] linkedDisplays;
	private List<Transform> linkedSquashColliders;

	private Transform squashCollider;

	private AudioSource audio;
	private Beam beam;
	private Monolith monolith;
	private Progress progress;
	private Squasher squasher;

	private void Awake() {
		audio = GetComponent<AudioSource>();
		beam = GetComponent<Beam>();
		monolith = GetComponent<Monolith>();
	}

	/// <summary>
	/// Rebuilt on each enable, and a Squasher must exist in the scene.
	/// </summary>
	private void OnEnable() {
		linkedSquashColliders = new List<Transform>();

		foreach (SecretSolutionDisplay linkedDisplay in linkedDisplays) {
			if (linkedDisplay != this) {
				linkedSquashColliders.Add(Squasher.FindCollider(linkedDisplay.transform));
			}
		}

		squashCollider = Squasher.FindCollider(transform);

		squasher = FindObjectOfType<Squasher>();
		squasher.onSquash.AddListener(OnSquash);
		squasher.onUnsquash.AddListener(OnUnsquash);
	}

	private void OnDisable() {
		squasher.onSquash.RemoveListener(OnSquash);
		squasher.onUnsquash.RemoveListener(OnUnsquash);
		squasher = null;
	}

	/// <summary>
	/// Progress may not be loaded yet at Start, so setup waits for it one frame at a time.
	/// </summary>
	private void Start() {
		progress = FindObjectOfType<Progress>();

		if (progress.Loaded) {
			Setup();
		} else {
			StartCoroutine(SetupWhenReady());
		}
	}

	private IEnumerator SetupWhenReady() {
		while (!progress.Loaded) {
			yield return null;
		}

		Setup();
	}

	private void Setup() {
		int secretLevel = progress.HasCompletedFinalLevelWithTwoMonoliths() ? secondStageIndex : firstStageIndex;
		bool unlocked = progress.IsSecretCompleted(secretLevel);

		if (unlocked) {
			// We have to read the stage's color to find the appropriate
			// material for the beam.
			LevelPackColor color = progress.levels.GetColor(secretLevel, false);

			monolith.ResetTo(raisedY);
			monolith.SetMaterial(color.monolith);
			monolith.ReverseTransmission();

			// Hide the beam so that it can animate in.
			beam.Hide();
			beam.SetMaterial(color.beam);

			// Wait a moment before beaming.
			StartCoroutine(AnimateInBeam());
		} else {
			monolith.ResetTo(buriedY);
			beam.Hide();
		}
	}

	private IEnumerator AnimateInBeam() {
		yield return new WaitForSeconds(0.5f);
		beam.AnimateIn();
	}

	/// <summary>
	/// When this collider is already pinned, it was pinned by a linked display, so it does not pin
	/// the others in turn.
	/// </summary>
	private void OnSquash(Transform squashed) {
		if (squasher.IsPinned(squashCollider)) {
			return;
		}

		if (squashed == squashCollider) {
			foreach (Transform linkedSquashCollider in linkedSquashColliders) {
				squasher.Pin(linkedSquashCollider);
			}
		}
	}

	private void OnUnsquash(Transform unsquashed) {
		if (unsquashed == squashCollider) {
			foreach (Transform linkedSquashCollider in linkedSquashColliders) {
				squasher.Unpin(linkedSquashCollider);
			}
		}
	}

	/// <summary>
	/// Delay and durations count steps, e.g. delay 3 at 2 steps per second starts after 1.5 s and
	/// descends for 3 s.
	/// </summary>
	public void Lower(float delay, float stepsPerSecond) {
		monolith.SetMaterial(buriedMaterial);

		monolith.Transition(raisedY, buriedY, delay / stepsPerSecond, 6.0f / stepsPerSecond);
		beam.AnimateOut(delay / stepsPerSecond);

		sounds.Play(sounds.monolith_lower, audio);
	}

	/// <summary>
	/// The island starts dropping three quarters of the way through the warp.
	/// </summary>
	public void Warp(float delay) {
		monolith.Warp(delay);
		StartCoroutine(DropIslandAfterWarp(delay + monolith.warpDuration * 0.75f));
		sounds.Play(sounds.monolith_warp, audio);
	}

	/// <summary>
	/// Floating is disabled first so it does not overwrite the island's position during the drop.
	/// Deactivating the object at the end also runs OnDisable, which removes the squash listeners.
	/// </summary>
	private IEnumerator DropIslandAfterWarp(float delay) {
		yield return new WaitForSeconds(delay);

		Transform island = transform.parent;
		Floating floating = island.GetComponent<Floating>();
		floating.enabled = false;

		// Drop the island pulling the monolith down.
		Vector3 initialPosition = island.localPosition;
		Vector3 finalPosition = initialPosition + dropPositionOffset;

		Vector3 initialAngles = island.localEulerAngles;
		Vector3 finalAngles = initialAngles + dropAnglesOffset;

		float time = 0.0f;
		while (time < dropDuration) {
			time += Time.deltaTime;

			float percentage = Easing.Quartic.In(time / dropDuration);
			island.localPosition = Vector3.Lerp(initialPosition, finalPosition, percentage);
			island.localEulerAngles = Vector3.Lerp(initialAngles, finalAngles, percentage);

			yield return null;
		}

		// Hide the monolith.
		gameObject.SetActive(false);
	}
}
