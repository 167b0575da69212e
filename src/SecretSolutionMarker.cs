/*
 * Marks a secret solution in a level with a monolith that is either Buried or Raised. OnEnable
 * collects the squash colliders of every secret Home and Passenger, subscribes to the Squasher,
 * takes the raised materials from this scene's LevelDatabase colour, and resets to buried.
 * Squashing the marker pins all of those secret colliders until it is unsquashed. Public methods
 * run the peek, raise, intro and pulse animations, and Pulse drives a shader time offset on the
 * raised material.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Beam))]
[RequireComponent(typeof(Monolith))]
public class SecretSolutionMarker : MonoBehaviour {
	private enum SecretSolutionMarkerState {
		Buried,
		Raised,
	}

	public LevelDatabase levels;
	public Sounds sounds;

	public float hiddenY;
	public float buriedY;
	public float raisedY;

	public Material buriedMaterial;
	private Material raisedMaterial;

	/// <summary>
	/// Shader property id, assigned in Start; it stays 0 until Start has run.
	/// </summary>
	private int _timeoffset;

	private SecretSolutionMarkerState state;
	private SecretSolutionMarkerState State {
		get {
			return state;
		}
		set {
			state = value;
		}
	}
	public bool Raised {
		get {
			return state == SecretSolutionMarkerState.Raised;
		}
	}

	private AudioSource audio;
	private Beam beam;
	private Monolith monolith;
	private Transform squashCollider;
	private List<Transform> secretSquashColliders;
	private Squasher squasher;

	/// <summary>
	/// Components are fetched here rather than in Awake, and every enable starts the marker buried.
	/// </summary>
	private void OnEnable() {
		audio = GetComponent<AudioSource>();
		beam = GetComponent<Beam>();
		monolith = GetComponent<Monolith>();

		secretSquashColliders = new List<Transform>();
		foreach (Home home in FindObjectsOfType<Home>()) {
			if (home.secret) {
				Transform collider = Squasher.FindCollider(home.transform);
				if (collider) {
					secretSquashColliders.Add(collider);
				}
			}
		}
		foreach (Passenger passenger in FindObjectsOfType<Passenger>()) {
			if (passenger.secret) {
				Transform collider = Squasher.FindCollider(passenger.transform);
				if (collider) {
					secretSquashColliders.Add(collider);
				}
			}
		}

		squashCollider = Squasher.FindCollider(transform);
		squasher = FindObjectOfType<Squasher>();
		squasher.onSquash.AddListener(OnSquash);
		squasher.onUnsquash.AddListener(OnUnsquash);

		SetRaisedMaterial();
		ResetToBuried();
	}

	private void OnDisable() {
		squasher.onSquash.RemoveListener(OnSquash);
		squasher.onUnsquash.RemoveListener(OnUnsquash);
		squasher = null;

		// Reset the material offset, so that the editor assets don't
		// mutate.
		if (raisedMaterial) {
			raisedMaterial.SetFloat(_timeoffset, 0.0f);
		}
	}

	private void Start() {
		// I can't call Shader.PropertyToID in field initializer, or
		// I get errors.
		_timeoffset = Shader.PropertyToID("_timeoffset");
	}

	private void SetRaisedMaterial() {
		// Returns -1 when this scene is not in the database; raisedMaterial then stays unset and
		// the beam keeps its material.
		int index = levels.GetIndexByFilename(gameObject.scene.name);
		if (index != -1) {
			LevelPackColor color = levels.GetColor(index, true);
			beam.SetMaterial(color.beam);
			raisedMaterial = color.monolith;
			if (state == SecretSolutionMarkerState.Raised) {
				monolith.SetMaterial(raisedMaterial);
			}
		}
	}

	private void OnSquash(Transform squashed) {
		if (squashed == squashCollider) {
			foreach (Transform secretSquashCollider in secretSquashColliders) {
				squasher.Pin(secretSquashCollider);
			}
		}
	}

	private void OnUnsquash(Transform unsquashed) {
		if (unsquashed == squashCollider) {
			foreach (Transform secretSquashCollider in secretSquashColliders) {
				squasher.Unpin(secretSquashCollider);
			}
		}
	}

	public void ResetToBuried() {
		monolith.ResetTo(buriedY);
		monolith.SetMaterial(buriedMaterial);
		beam.Hide();
		State = SecretSolutionMarkerState.Buried;
	}

	public void ResetToRaised() {
		monolith.ResetTo(raisedY);
		monolith.SetMaterial(raisedMaterial);
		beam.Show();
		State = SecretSolutionMarkerState.Raised;
	}

	/// <summary>
	/// Unlike ResetToRaised, the beam stays hidden for 0.5 s and then animates in.
	/// </summary>
	public void IntroToRaised() {
		monolith.ResetTo(raisedY);
		monolith.SetMaterial(raisedMaterial);
		beam.Hide();
		StartCoroutine(AnimateInBeam());
		State = SecretSolutionMarkerState.Raised;
	}

	private IEnumerator AnimateInBeam() {
		yield return new WaitForSeconds(0.5f);
		beam.AnimateIn();
	}

	public void Pulse() {
		StartCoroutine(PulseMonolith());
		sounds.Play(sounds.monolith_pulse, audio);
	}

	private IEnumerator PulseMonolith() {
		monolith.SetMaterial(raisedMaterial);

		// Coordinate the wave with the raise.
		raisedMaterial.SetFloat(_timeoffset, 1.25f - Time.time);

		yield return new WaitForSeconds(2.0f);

		raisedMaterial.SetFloat(_timeoffset, 0.0f);
		monolith.SetMaterial(buriedMaterial);
	}

	/// <summary>
	/// Rises from hidden to buried over 6 steps, e.g. 2 s at 3 steps per second.
	/// </summary>
	public void Peek(float stepsPerSecond) {
		monolith.Transition(hiddenY, buriedY, 0.00f, 6.0f / stepsPerSecond);
		sounds.Play(sounds.monolith_peek, audio);
	}

	/// <summary>
	/// Takes 12 steps, twice as long as Peek.
	/// </summary>
	public void Raise(float stepsPerSecond) {
		monolith.Transition(buriedY, raisedY, 0.0f, 12.0f / stepsPerSecond);
		monolith.SetMaterial(raisedMaterial);
		beam.AnimateIn();
		State = SecretSolutionMarkerState.Raised;
		sounds.Play(sounds.monolith_raise, audio);
	}
}
