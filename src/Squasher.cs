/*
 * Lets the player squash objects on one physics layer by holding a touch or the left mouse button
 * over them. Each squash flattens the hit object's parent and counter-scales the object, then
 * springs both back with an eased transition on release. Each frame, Update clears every squashed
 * transform's held flag, raycasts from each active pointer to set it again, and unsquashes
 * whatever stayed unheld. Neutral parent scales are recorded on the first flatten, and pressing
 * again stops a running bounce-back. Pinned transforms stay flat until unpinned.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

[RequireComponent(typeof(AudioSource))]
public class Squasher : MonoBehaviour
{
	/// <summary>
	/// Raycasts only hit this layer, and FindCollider looks for it; layerMask is its bitmask.
	/// </summary>
	public static int layer = 10;
	public static int layerMask = 1 << layer;

	public Sounds sounds;

	public float duration;
	public float maximumRaycastDistance;
	/// <summary>
	/// The parent's scale multiplier while squashed; the hit child gets the reciprocal, so (1, 0.5,
	/// 1) halves the parent and doubles the child, keeping the child's world size.
	/// </summary>
	public Vector3 scale;

	[System.Serializable]
	public class SquasherEvent : UnityEvent<Transform> { }

	public SquasherEvent onSquash;
	public SquasherEvent onUnsquash;

	/// <summary>
	/// Keyed by the hit transform, holding its parent's scale before the first flatten; cleared
	/// only on disable.
	/// </summary>
	private Dictionary<Transform, Vector3> neutralScales;
	private Dictionary<Transform, bool> stillSquashed;
	private Dictionary<Transform, Coroutine> unsquashCoroutines;

	private List<Transform> pinned;
	private List<Transform> squashed;
	private List<Transform> unsquash;

	public bool IsSquashing { get { return squashed.Count != 0; } }

	public AudioSource audio;
	private bool squashedThisFrame;
	private bool unsquashedThisFrame;
	/// <summary>
	/// Reset at the start of every Update, so CancelDefaultSounds only counts when called during
	/// that frame's squash or unsquash events.
	/// </summary>
	private bool defaultSoundCancelled;

	void OnEnable()
	{
		audio = GetComponent<AudioSource>();

		neutralScales = new Dictionary<Transform, Vector3>();
		stillSquashed = new Dictionary<Transform, bool>();
		unsquashCoroutines = new Dictionary<Transform, Coroutine>();
		pinned = new List<Transform>();
		squashed = new List<Transform>();
		unsquash = new List<Transform>();
	}

	void OnDisable()
	{
		// Coroutines can't start on an inactive object, so bounce-backs start only when the
		// component is disabled while its object stays active.
		if (gameObject.activeInHierarchy)
		{
			foreach (var transform in squashed)
				Unsquash(transform);
		}

		neutralScales.Clear();
		stillSquashed.Clear();
		pinned.Clear();
		squashed.Clear();
		unsquash.Clear();
	}

	// Update is called once per frame
	void Update ()
	{
		squashedThisFrame = false;
		unsquashedThisFrame = false;
		defaultSoundCancelled = false;

		// Clears every held flag; RaycastToSquash sets it again for whatever is still under a
		// pointer.
		foreach (var transform in squashed)
			stillSquashed[transform] = false;

		// Touches take priority over the mouse, and only ended or cancelled touches stop counting,
		// so lifting a finger releases the object.
		if (Input.touchCount > 0)
		{
			foreach (var touch in Input.touches)
			{
				if (touch.phase == TouchPhase.Began 
					|| touch.phase == TouchPhase.Moved 
					|| touch.phase == TouchPhase.Stationary)
				{
					RaycastToSquash(touch.position);
				}
			}
		}
		else if (Input.GetMouseButton(0))
		{
			RaycastToSquash(Input.mousePosition);
		}

		// Releases are collected in a separate list because removing from stillSquashed while
		// enumerating it would throw.
		foreach (var pair in stillSquashed)
		{
			if (!pair.Value)
			{
				Unsquash(pair.Key);
				unsquash.Add(pair.Key);
			}
		}

		foreach (var transform in unsquash)
		{
			stillSquashed.Remove(transform);
			squashed.Remove(transform);
		}
		unsquash.Clear();

		// At most one default squash and one unsquash sound per frame, however many objects
		// changed.
		if (audio && !defaultSoundCancelled)
		{
			if (squashedThisFrame)
				sounds.Play(sounds.squash, audio);
			if (unsquashedThisFrame)
				sounds.Play(sounds.unsquash, audio);
		}
	}

	void RaycastToSquash(Vector2 screenPosition)
	{
		var main = Camera.main;
		var ray = main.ScreenPointToRay(screenPosition);
		// Every collider on the layer along the ray is squashed, including triggers, not only the
		// nearest.
		RaycastHit[] hits = Physics.RaycastAll(ray, maximumRaycastDistance, layerMask, QueryTriggerInteraction.Collide);
		foreach (var hit in hits)
			Squash(hit.transform);
	}

	// absent from this list means "not pinned"
	public void Pin(Transform transform)
	{
		// Pinning flattens immediately without events or sounds. Pinning twice adds a duplicate
		// entry, and a single Unpin then leaves the transform still pinned.
		pinned.Add(transform);
		Flatten(transform);
	}

	public void Unpin(Transform transform)
	{
		pinned.Remove(transform);
		// Starts the bounce-back even for a transform that wasn't pinned, without raising
		// onUnsquash.
		Unflatten(transform);
	}

	public bool IsPinned(Transform transform)
	{
		return pinned.Contains(transform);
	}

	public void CancelDefaultSounds()
	{
		defaultSoundCancelled = true;
	}

	void Squash(Transform transform)
	{
		if (IsPinned(transform))
			return;

		// A transform that is already held is only marked again, so events and sounds fire once
		// per press.
		if (stillSquashed.ContainsKey(transform))
		{
			stillSquashed[transform] = true;
			return;
		}

		stillSquashed[transform] = true;
		squashed.Add(transform);

		Flatten(transform);
		onSquash.Invoke(transform);

		squashedThisFrame = true;
	}

	void Flatten(Transform transform)
	{
		// Stops a running bounce-back so it can't overwrite the new flattened scales.
		if (unsquashCoroutines.ContainsKey(transform))
		{
			StopCoroutine(unsquashCoroutines[transform]);
			unsquashCoroutines.Remove(transform);
		}

		// Recorded only once, so a scale caught mid-bounce is never taken as neutral.
		if (!neutralScales.ContainsKey(transform))
			neutralScales[transform] = transform.parent.localScale;

		var neutralScale = neutralScales[transform];

		transform.parent.localScale = Vector3.Scale(scale, neutralScale);
		transform.localScale = new Vector3(1 / scale.x, 1 / scale.y, 1 / scale.z);
	}

	void Unsquash(Transform transform)
	{
		// A pinned transform stays flat but is still dropped from the squashed list by Update.
		if (IsPinned(transform))
			return;

		Unflatten(transform);

		onUnsquash.Invoke(transform);

		unsquashedThisFrame = true;
	}

	void Unflatten(Transform transform)
	{
		unsquashCoroutines[transform] = StartCoroutine(UnsquashTransition(transform, duration));
	}

	IEnumerator UnsquashTransition(Transform transform, float duration)
	{
		var elapsed = 0f;
		var neutralScale = neutralScales[transform];
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			// Progress can pass 1 on the last step, and a zero duration skips the loop entirely.
			var t = Easing.Bounce.Out(elapsed / duration);

			var scaleMultiplier = Vector3.Lerp(scale, Vector3.one, t);
			transform.parent.localScale = Vector3.Scale(scaleMultiplier, neutralScale);
			transform.localScale = new Vector3(1 / scaleMultiplier.x, 1 / scaleMultiplier.y, 1 / scaleMultiplier.z);

			yield return null;
		}

		// Snaps exactly to neutral, removing any leftover from the final eased step.
		transform.parent.localScale = neutralScale;
		transform.localScale = Vector3.one;

		unsquashCoroutines.Remove(transform);
	}

	public static Transform FindCollider(Transform parent)
	{
		// Only direct children are checked, and the first one on the squash layer wins; without
		// one, the result is null.
		for (int i = 0; i < parent.childCount; i++)
		{
			var child = parent.GetChild(i);
			if (child.gameObject.layer == layer)
				return child;
		}

		return null;
	}
}

/// <summary>
/// Each subclass plays its own squash and unsquash clips through the squasher's AudioSource.
/// </summary>
public class PlayGreenPassengerSquashedSounds : PlaySquashedSounds
{
	protected override void PlaySquashedSound()
	{
		sounds.Play(sounds.alien_squash_blob, squasher.audio);
	}

	protected override void PlayUnsquashedSound()
	{
		sounds.Play(sounds.alien_unsquash_blob, squasher.audio);
	}
}

public class PlayMonolithSquashedSounds : PlaySquashedSounds
{
	protected override void PlaySquashedSound()
	{
		sounds.Play(sounds.monolith_squash, squasher.audio);
	}

	protected override void PlayUnsquashedSound()
	{
		sounds.Play(sounds.monolith_unsquash, squasher.audio);
	}
}

public class PlayOrangePassengerSquashedSounds : PlaySquashedSounds
{
	protected override void PlaySquashedSound()
	{
		sounds.Play(sounds.alien_squash_spider, squasher.audio);
	}

	protected override void PlayUnsquashedSound()
	{
		sounds.Play(sounds.alien_unsquash_spider, squasher.audio);
	}
}

public class PlayPurplePassengerSquashedSounds : PlaySquashedSounds
{
	protected override void PlaySquashedSound()
	{
		sounds.Play(sounds.alien_squash_tall, squasher.audio);
	}

	protected override void PlayUnsquashedSound()
	{
		sounds.Play(sounds.alien_unsquash_tall, squasher.audio);
	}
}
