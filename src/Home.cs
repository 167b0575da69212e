/*
 * Destination piece that animates opening through an optional child Animator and plays a sound
 * chosen by color. Open starts a single transition coroutine, restarting it on each call.
 * RestoreState stops that coroutine and resets the animator and any OpenAnimation.
 */
using System.Collections;
using UnityEngine;

public class Home : Piece
{
	public PassengerColor color;

	public int priority;

	public bool secret;

	private Animator animator;

	private IEnumerator transition;

	private OpenAnimation openAnimation;

	public override bool Blocking
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// Either component may be absent. Open and RestoreState check before use, but SetColor does
	/// not.
	/// </summary>
	private void Start()
	{
		animator = GetComponentInChildren<Animator>();
		openAnimation = GetComponentInChildren<OpenAnimation>();
	}

	public override void RestoreState()
	{
		base.RestoreState();
		StopTransition();
		if (animator)
		{
			animator.SetTrigger("reset");
			animator.SetBool("passenger", false);
			animator.SetBool("building", false);
		}
		if (openAnimation)
		{
			openAnimation.StopAndReset();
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

	public void Open(float stepsPerSecond)
	{
		if (animator)
		{
			StartTransition(OpenTransition(stepsPerSecond));
		}
		sounds.Play(sounds.box_open, audio);
	}

	private IEnumerator OpenTransition(float stepsPerSecond)
	{
		animator.SetFloat("open_multiplier", stepsPerSecond / 3f);
		animator.SetBool("passenger", true);
		// The building appears 4/stepsPerSecond seconds after the passenger flag is set, for
		// example 2 s at 2 steps per second.
		yield return new WaitForSeconds(4f / stepsPerSecond);
		animator.SetBool("building", true);
		switch (color)
		{
		case PassengerColor.Purple:
			sounds.Play(sounds.house_appearing_home, audio);
			break;
		case PassengerColor.Orange:
			sounds.Play(sounds.house_appearing_restaurant, audio);
			break;
		case PassengerColor.Green:
			sounds.Play(sounds.house_appearing_garden, audio);
			break;
		}
	}

	public void SetColor(PassengerColor display)
	{
		// Only wildcard homes take a display color; other homes keep their own.
		if (color == PassengerColor.Wildcard)
		{
			animator.SetInteger("color", (int)display);
		}
	}
}
