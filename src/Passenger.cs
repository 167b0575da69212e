/*
 * Animates a passenger piece boarding a carriage, alighting into a home, bouncing off a carriage
 * and turning in place. Every animation runs through one transition coroutine, so starting one
 * cancels any other. RestoreState stops that coroutine, reactivates the object and resets the
 * animator. Board, Alight and Bounce skip the movement when there is no child Animator, but their
 * sounds still play by color. TurnToFaceCamera sets the turning flag, which is cleared when a
 * rotation finishes or state is restored.
 */
using System.Collections;
using UnityEngine;

public class Passenger : Piece
{
	public PassengerColor color;

	public bool slimy;

	public bool secret;

	/// <summary>
	/// Rotation that TurnToFaceCamera turns to.
	/// </summary>
	internal Quaternion rotationToFaceCamera;

	private Animator animator;

	private IEnumerator transition;

	private bool turning;

	public override bool Blocking
	{
		get
		{
			return true;
		}
	}

	public bool Turning
	{
		get
		{
			return turning;
		}
	}

	private void Start()
	{
		animator = GetComponentInChildren<Animator>();
		turning = false;
	}

	public override void RestoreState()
	{
		base.RestoreState();
		StopTransition();
		turning = false;
		gameObject.SetActive(true);
		if (animator)
		{
			animator.SetTrigger("trigger_reset");
			animator.SetBool("riding", false);
		}
	}

	private void StartTransition(IEnumerator coroutine)
	{
		StopTransition();
		StartCoroutine(transition = coroutine);
	}

	private void StopTransition()
	{
		if (transition != null)
		{
			StopCoroutine(transition);
		}
		transition = null;
	}

	public void Board(Carriage carriage, float stepsPerSecond, Quaternion? rotation = null)
	{
		if (animator)
		{
			StartTransition(BoardTransition(carriage, stepsPerSecond, rotation));
		}
		switch (color)
		{
		case PassengerColor.Purple:
			sounds.Play(sounds.alien_boarding_tall, audio);
			break;
		case PassengerColor.Orange:
			sounds.Play(sounds.alien_boarding_spider, audio);
			break;
		case PassengerColor.Green:
			sounds.Play(sounds.alien_boarding_blob, audio);
			break;
		}
	}

	private IEnumerator BoardTransition(Carriage carriage, float stepsPerSecond, Quaternion? rotation)
	{
		animator.SetFloat("jump_and_fall_multiplier", stepsPerSecond);
		animator.SetTrigger("trigger_jump");
		// Assigning parent keeps the world position, so initialPosition is the current spot
		// expressed in carriage space, and the lerp ends on top of the carriage.
		transform.parent = carriage.transform;
		Vector3 initialPosition = transform.localPosition;
		Vector3 finalPosition = new Vector3(0f, 1.05f, 0f);
		Quaternion initialRotation = transform.localRotation;
		Quaternion finalRotation = Quaternion.identity;
		// With no rotation given, the passenger ends aligned with the carriage; otherwise the
		// given rotation is composed with the carriage's local rotation.
		if (rotation.HasValue)
		{
			finalRotation = rotation.Value * carriage.transform.localRotation;
		}
		// A negative start holds the pose for 0.5/stepsPerSecond seconds, because Max clamps the
		// fraction to 0. At 2 steps per second, for example, it waits 0.25 s and then moves for 1
		// s.
		float time = -0.5f / stepsPerSecond;
		float duration = 2f / stepsPerSecond;
		bool riding = false;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float percentage = Easing.Quadratic.InOut(Mathf.Max(0f, time / duration));
			transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, percentage);
			transform.localRotation = Quaternion.Lerp(initialRotation, finalRotation, percentage);
			yield return null;
			// The riding flag is set once, after the first frame of the jump.
			if (!riding)
			{
				animator.SetBool("riding", true);
				riding = true;
			}
		}
		transform.localPosition = finalPosition;
		transform.localRotation = finalRotation;
	}

	public void Alight(Home home, float stepsPerSecond)
	{
		if (animator)
		{
			StartTransition(AlightTransition(home, stepsPerSecond));
		}
		switch (color)
		{
		case PassengerColor.Purple:
			sounds.Play(sounds.alien_alighting_tall, audio);
			break;
		case PassengerColor.Orange:
			sounds.Play(sounds.alien_alighting_spider, audio);
			break;
		case PassengerColor.Green:
			sounds.Play(sounds.alien_alighting_blob, audio);
			break;
		}
	}

	private IEnumerator AlightTransition(Home home, float stepsPerSecond)
	{
		animator.SetFloat("jump_and_fall_multiplier", stepsPerSecond);
		animator.SetTrigger("trigger_jump");
		// This moves up one level out of the carriage, so the passenger must be a carriage child,
		// as it is after Board.
		transform.parent = transform.parent.parent;
		Vector3 initialPosition = transform.localPosition;
		Vector3 finalPosition = home.transform.localPosition;
		Quaternion initialRotation = transform.localRotation;
		Quaternion finalRotation = Quaternion.LookRotation(direction.ToVector3(), Vector3.up);
		float time = -0.75f / stepsPerSecond;
		float duration = 2f / stepsPerSecond;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float percentage = Easing.Quadratic.InOut(Mathf.Max(0f, time / duration));
			transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, percentage);
			transform.localRotation = Quaternion.Lerp(initialRotation, finalRotation, percentage);
			yield return null;
		}
		transform.localPosition = finalPosition;
		transform.localRotation = finalRotation;
		// In the second phase, over 1/stepsPerSecond seconds, the passenger flattens to zero
		// height and sinks 0.3 units, then is deactivated. RestoreState reactivates it.
		time = 0f;
		duration = 1f / stepsPerSecond;
		Vector3 initialScale = transform.localScale;
		Vector3 finalScale = new Vector3(1f, 0f, 1f);
		initialPosition = transform.localPosition;
		finalPosition = new Vector3(0f, -0.3f, 0f) + initialPosition;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float percentage = Easing.Quadratic.InOut(time / duration);
			transform.localScale = Vector3.Lerp(initialScale, finalScale, percentage);
			transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, percentage);
			yield return null;
		}
		transform.localScale = finalScale;
		gameObject.SetActive(false);
	}

	public void TurnToFaceDirection(float stepsPerSecond)
	{
		// This does not set turning, but the rotation coroutine clears the flag when it completes.
		StartTransition(RotateToTransition(Quaternion.LookRotation(direction.ToVector3(), Vector3.up), stepsPerSecond));
	}

	public void TurnToFaceCamera(float stepsPerSecond)
	{
		turning = true;
		StartTransition(RotateToTransition(rotationToFaceCamera, stepsPerSecond));
		// Green passengers turn without a refusal sound.
		switch (color)
		{
		case PassengerColor.Purple:
			sounds.Play(sounds.alien_refusing_tall, audio);
			break;
		case PassengerColor.Orange:
			sounds.Play(sounds.alien_refusing_spider, audio);
			break;
		}
	}

	private IEnumerator RotateToTransition(Quaternion finalRotation, float stepsPerSecond)
	{
		Quaternion initialRotation = transform.localRotation;
		float time = 0f;
		float duration = 2f / stepsPerSecond;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float percentage = Easing.Quadratic.InOut(time / duration);
			transform.localRotation = Quaternion.Lerp(initialRotation, finalRotation, percentage);
			yield return null;
		}
		transform.localRotation = finalRotation;
		turning = false;
	}

	public void Bounce(Carriage carriage, float stepsPerSecond)
	{
		if (animator)
		{
			StartTransition(BounceTransition(carriage, stepsPerSecond));
		}
	}

	private IEnumerator BounceTransition(Carriage carriage, float stepsPerSecond)
	{
		animator.SetFloat("jump_and_fall_multiplier", stepsPerSecond / 1.25f);
		animator.SetTrigger("trigger_jump");
		Vector3 initialPosition = transform.localPosition;
		// The target is 80% of the way to the carriage; the passenger goes there and comes back to
		// initialPosition.
		Vector3 finalPosition = Vector3.Lerp(initialPosition, carriage.transform.localPosition, 0.8f);
		Vector3 heightOffset = new Vector3(0f, 0.65f, 0f);
		Quaternion initialRotation = transform.localRotation;
		Quaternion finalRotation = Quaternion.LookRotation(direction.ToVector3(), Vector3.up);
		// Motion starts after 0.75/stepsPerSecond seconds. At 2 steps per second, that is a 0.375
		// s wait followed by 1.25 s of motion.
		float time = -0.75f / stepsPerSecond;
		float duration = 2.5f / stepsPerSecond;
		bool playedSound = false;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float percentage = Mathf.Max(0f, time / duration);
			float halfPercentage;
			if (percentage < 0.5f)
			{
				// halfPercentage rises from 0 to 1 over the first half and falls back to 0 over
				// the second, giving a there-and-back path.
				halfPercentage = percentage / 0.5f;
			}
			else
			{
				// The sound plays once, when the bounce passes its midpoint.
				if (!playedSound)
				{
					playedSound = true;
					switch (color)
					{
					case PassengerColor.Purple:
						sounds.Play(sounds.alien_bouncing_tall, audio);
						break;
					case PassengerColor.Orange:
						sounds.Play(sounds.alien_bouncing_spider, audio);
						break;
					case PassengerColor.Green:
						sounds.Play(sounds.alien_bouncing_blob, audio);
						break;
					}
				}
				halfPercentage = 1f - (percentage - 0.5f) / 0.5f;
			}
			float easedHalfPercentage = Easing.Quadratic.InOut(halfPercentage);
			// Height is 0.65 × (1 + (h − 1)³), which is 0 at h = 0, 0.65 at h = 1 and about 0.57
			// at h = 0.5.
			transform.localPosition = Vector3.Lerp(initialPosition, finalPosition, easedHalfPercentage) + heightOffset * (1f + Mathf.Pow(halfPercentage - 1f, 3f));
			transform.localRotation = Quaternion.Lerp(initialRotation, finalRotation, easedHalfPercentage);
			yield return null;
		}
		// The passenger ends where it started but faces its grid direction.
		transform.localPosition = initialPosition;
		transform.localRotation = finalRotation;
	}
}
