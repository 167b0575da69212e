/*
 * Drives a driver character's Animator. A driving bool selects between two idle loops. While
 * driving, a coroutine fires a fiddle trigger at random intervals. While not driving, another
 * fires stretch or wave at random intervals. Only one loop runs at a time, and it restarts
 * whenever the state changes or the component is re-enabled.
 */
using System.Collections;
using UnityEngine;

public class Driver : MonoBehaviour
{
	public float fiddleAnimationLength;
	public float minimumFiddleDelay;
	public float maximumFiddleDelay;
	public float stretchAnimationLength;
	public float waveAnimationLength;
	public float minimumStretchOrWaveDelay;
	public float maximumStretchOrWaveDelay;

	private bool driving;
	private Animator animator;
	private Coroutine fiddle;
	private Coroutine stretchOrWave;
	/// <summary>
	/// Animator parameter hashes are computed once in Awake so that triggers avoid string lookups.
	/// </summary>
	private int DRIVING;
	private int FIDDLE;
	private int RESET;
	private int STRETCH;
	private int WAVE;

	public bool Driving
	{
		get
		{
			return driving;
		}

		set
		{
			// Assigning the same value does nothing, so the running loop is not restarted and its
			// timing is not reset.
			if (driving == value)
			{
				return;
			}
		
			driving = value;
			UpdateDrivingState();
		}
	}

	private void Awake()
	{
		DRIVING = Animator.StringToHash("driving");
		FIDDLE = Animator.StringToHash("fiddle");
		RESET = Animator.StringToHash("reset");
		STRETCH = Animator.StringToHash("stretch");
		WAVE = Animator.StringToHash("wave");
		animator = GetComponent<Animator>();
	}

	private void OnEnable()
	{
		UpdateDrivingState();
	}

	private void UpdateDrivingState()
	{
		// While inactive, nothing happens. OnEnable reapplies the state and restarts the loop.
		if (isActiveAndEnabled)
		{
			animator.SetBool(DRIVING, driving);
			StartTriggerCoroutine();
		}
	}

	private void StopTriggerCoroutines()
	{
		if (fiddle != null)
		{
			StopCoroutine(fiddle);
			fiddle = null;
		}
		
		if (stretchOrWave != null)
		{
			StopCoroutine(stretchOrWave);
			stretchOrWave = null;
		}
	}

	private void StartTriggerCoroutine()
	{
		// Both loops are stopped before one is started, so at most one is running.
		StopTriggerCoroutines();

		if (driving)
		{
			// Stale triggers are cleared so that one set just before the switch does not fire in
			// the new state.
			animator.ResetTrigger(FIDDLE);
			fiddle = StartCoroutine(Fiddle());
		}
		else
		{
			animator.ResetTrigger(STRETCH);
			animator.ResetTrigger(WAVE);
			stretchOrWave = StartCoroutine(StretchOrWave());
		}
	}

	public void Reset()
	{
		// This switches to the idle loop through the setter, then fires the reset trigger if the
		// Animator can receive it.
		Driving = false;
		if (animator.isActiveAndEnabled)
		{
			animator.SetTrigger(RESET);
		}
	}

	private IEnumerator Fiddle()
	{
		yield return new WaitForSeconds(Random.Range(minimumFiddleDelay, maximumFiddleDelay));

		while (driving)
		{
			animator.SetTrigger(FIDDLE);
			// The wait includes the animation length. For example, with a 2 s fiddle and 3–5 s
			// delays, the next fiddle comes 5–7 s later.
			yield return new WaitForSeconds(fiddleAnimationLength + Random.Range(minimumFiddleDelay, maximumFiddleDelay));
		}
	}

	private IEnumerator StretchOrWave()
	{
		yield return new WaitForSeconds(Random.Range(minimumStretchOrWaveDelay, maximumStretchOrWaveDelay));

		while (!driving)
		{
			// This is roughly an even split between stretch and wave.
			if (Random.Range(0.0f, 0.99999f) < 0.5f)
			{
				animator.SetTrigger(STRETCH);
				yield return new WaitForSeconds(stretchAnimationLength + Random.Range(minimumStretchOrWaveDelay, maximumStretchOrWaveDelay));
			}
			else
			{
				animator.SetTrigger(WAVE);
				yield return new WaitForSeconds(waveAnimationLength + Random.Range(minimumStretchOrWaveDelay, maximumStretchOrWaveDelay));
			}
		}
	}
}
