/*
 * Animates a train carriage's vertical bounce and its slime coating. Boarded and Alighted restart
 * one bounce coroutine, while Slimed and SlimedImmediately drive a second coroutine and the slimy
 * flag. RestoreState stops both coroutines and clears every slime effect. Each Start helper stops
 * the running coroutine of its kind first, so at most one of each runs at a time.
 */
using System.Collections;
using UnityEngine;

public class Carriage : Piece
{
	public Renderer slimeRenderer;

	public ParticleSystem slimeSplash;

	public ParticleSystem stinkLines;

	private int slimeOpacityId;

	private Material slimeMaterial;

	private bool slimy;

	private IEnumerator bounceTransition;

	private IEnumerator slimedTransition;

	public bool Slimy
	{
		get
		{
			return slimy;
		}
	}

	protected override void Awake()
	{
		base.Awake();
		slimeOpacityId = Shader.PropertyToID("_opacity");
		// Reading .material gives this renderer its own material instance, so opacity changes here
		// affect only this carriage.
		slimeMaterial = slimeRenderer.material;
		SetSlime(0f);
		slimy = false;
	}

	public override void RestoreState()
	{
		base.RestoreState();
		StopBounceTransition();
		StopSlimedTransition();
		SetSlime(0f);
		slimeSplash.Clear();
		stinkLines.Stop();
		stinkLines.Clear();
		slimy = false;
	}

	private void StartBounceTransition(IEnumerator coroutine)
	{
		StopBounceTransition();
		StartCoroutine(bounceTransition = coroutine);
	}

	private void StopBounceTransition()
	{
		if (bounceTransition != null)
		{
			StopCoroutine(bounceTransition);
		}
		bounceTransition = null;
	}

	public void Boarded(float stepsPerSecond)
	{
		StartBounceTransition(BounceTransition(-0.2f, 2.5f, stepsPerSecond));
	}

	public void Alighted(float stepsPerSecond)
	{
		StartBounceTransition(BounceTransition(-0.05f, 0.25f, stepsPerSecond));
	}

	private IEnumerator BounceTransition(float offset, float delay, float stepsPerSecond)
	{
		// Time starts negative, so the bounce waits delay/stepsPerSecond seconds with t clamped to
		// 0. For example, Boarded at 2 steps per second waits 1.25 s, then dips to -0.2 and back
		// over 0.75 s.
		float time = -delay / stepsPerSecond;
		float duration = 1.5f / stepsPerSecond;
		while (time <= duration)
		{
			time += Time.deltaTime;
			float t = Mathf.Clamp01(time / duration);
			// The first half eases toward the offset, and the second half mirrors the same curve
			// back toward zero.
			if (t < 0.5f)
			{
				transform.localPosition = new Vector3(transform.localPosition.x, Easing.Quadratic.Out(t / 0.5f) * offset, transform.localPosition.z);
			}
			else
			{
				transform.localPosition = new Vector3(transform.localPosition.x, Easing.Quadratic.Out(1f - (t - 0.5f) / 0.5f) * offset, transform.localPosition.z);
			}
			yield return null;
		}
		transform.localPosition = new Vector3(transform.localPosition.x, 0f, transform.localPosition.z);
	}

	private void StartSlimedTransition(IEnumerator coroutine)
	{
		StopSlimedTransition();
		StartCoroutine(slimedTransition = coroutine);
	}

	private void StopSlimedTransition()
	{
		if (slimedTransition != null)
		{
			StopCoroutine(slimedTransition);
		}
		slimedTransition = null;
	}

	private void SetSlime(float value)
	{
		slimeMaterial.SetFloat(slimeOpacityId, value);
	}

	public void Slimed(float stepsPerSecond)
	{
		StartSlimedTransition(SlimedTransition(2f / stepsPerSecond, 2f / stepsPerSecond));
		if (!slimy)
		{
			slimy = true;
		}
	}

	public void SlimedImmediately()
	{
		if (!slimy)
		{
			stinkLines.Play();
			SetSlime(1f);
			slimy = true;
		}
	}

	private IEnumerator SlimedTransition(float duration, float delay)
	{
		float elapsed = -delay;
		// This line runs when StartCoroutine executes the body up to its first yield, which
		// happens before Slimed sets slimy, so it records whether the carriage was already slimy.
		bool alreadySlimy = slimy;
		while (elapsed < 0f)
		{
			elapsed += Time.deltaTime;
			yield return null;
		}
		slimeSplash.Emit(1);
		if (!alreadySlimy)
		{
			stinkLines.Play();
		}
		while (elapsed < duration)
		{
			elapsed += Time.deltaTime;
			float t = Mathf.Clamp01(elapsed / duration);
			if (!alreadySlimy)
			{
				SetSlime(t);
			}
			yield return null;
		}
		SetSlime(1f);
	}
}
