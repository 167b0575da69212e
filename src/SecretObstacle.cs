/*
 * Drives a hidden monolith through buried, raised and lit states, using the required Monolith and
 * a Beam on the same object. Start waits until Progress has loaded, then takes the beam and lit
 * materials from the pack color of the last played level. The reset methods snap to a state
 * instantly, while Raise, Light, Warp and LightAndWarp animate and play sounds.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Monolith))]
public class SecretObstacle : Obstacle
{
	public float buriedY;

	public float raisedY;

	public float bashY;

	public float bashDuration;

	public float lightAndWarpDelay;

	public Material buriedMaterial;

	private Material litMaterial;

	public GameObject shadow;

	private Beam beam;

	private Monolith monolith;

	private Progress progress;

	private SecretObstacleState state;

	protected override void Awake()
	{
		base.Awake();
		beam = GetComponent<Beam>();
		monolith = GetComponent<Monolith>();
		state = SecretObstacleState.Buried;
	}

	private void Start()
	{
		progress = Object.FindObjectOfType<Progress>();
		if (progress.Loaded)
		{
			Setup();
		}
		else
		{
			StartCoroutine(SetupWhenReady());
		}
	}

	private IEnumerator SetupWhenReady()
	{
		while (!progress.Loaded)
		{
			yield return null;
		}
		Setup();
	}

	private void Setup()
	{
		// A LastPlayed of -1 skips setup, leaving the beam material unchanged and litMaterial
		// unset.
		if (progress.LastPlayed != -1)
		{
			LevelPackColor color = progress.levels.GetColor(progress.LastPlayed, true);
			beam.SetMaterial(color.beam);
			litMaterial = color.monolith;
			// If Light or IntroToLit already ran before setup, the lit material is applied now
			// that it is known.
			if (state == SecretObstacleState.Lit)
			{
				monolith.SetMaterial(litMaterial);
			}
		}
	}

	public void ResetToBuried()
	{
		monolith.ResetTo(buriedY);
		monolith.SetMaterial(buriedMaterial);
		beam.Hide();
		// Warp starts HideShadowDuringWarp by name, which lets this StopCoroutine-by-name call
		// stop it before the shadow is restored.
		StopCoroutine("HideShadowDuringWarp");
		shadow.SetActive(true);
		state = SecretObstacleState.Buried;
	}

	public void ResetToRaised()
	{
		monolith.ResetTo(raisedY);
		monolith.SetMaterial(buriedMaterial);
		beam.Hide();
		StopCoroutine("HideShadowDuringWarp");
		shadow.SetActive(true);
		state = SecretObstacleState.Raised;
	}

	public void Raise()
	{
		monolith.Transition(buriedY, raisedY, 0f, 4.6f);
		state = SecretObstacleState.Raised;
		sounds.Play(sounds.monolith_raise, audio);
	}

	public void Light()
	{
		monolith.SetMaterial(litMaterial);
		monolith.Bash(raisedY, bashY, 0f, bashDuration);
		beam.AnimateIn();
		state = SecretObstacleState.Lit;
		sounds.Play(sounds.monolith_light, audio);
	}

	public void IntroToLit()
	{
		monolith.ResetTo(raisedY);
		monolith.SetMaterial(litMaterial);
		beam.Hide();
		// The beam animates in 0.5 s after the instant switch to lit.
		StartCoroutine(AnimateInBeam());
		state = SecretObstacleState.Lit;
	}

	public void Warp()
	{
		monolith.Warp(0f);
		StartCoroutine("HideShadowDuringWarp");
		sounds.Play(sounds.monolith_warp, audio);
	}

	public void LightAndWarp(float delay = 0f)
	{
		StartCoroutine(LightAndWarpTransition(delay));
	}

	private IEnumerator AnimateInBeam()
	{
		yield return new WaitForSeconds(0.5f);
		beam.AnimateIn();
	}

	private IEnumerator HideShadowDuringWarp()
	{
		// The shadow disappears three quarters of the way into the warp.
		yield return new WaitForSeconds(monolith.warpDuration * 0.75f);
		shadow.SetActive(false);
	}

	private IEnumerator LightAndWarpTransition(float delay)
	{
		yield return new WaitForSeconds(delay);
		Light();
		// Warp starts after the bash finishes, plus lightAndWarpDelay.
		yield return new WaitForSeconds(bashDuration + lightAndWarpDelay);
		Warp();
	}

	private enum SecretObstacleState
	{
		Buried = 0,
		Raised = 1,
		Lit = 2
	}
}
