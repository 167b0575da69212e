/*
 * Animates a monolith's local position and scale with coroutines, and moves the Level found on
 * enable so the scene shakes or follows along. Bash, Transition and Warp each go through
 * StartTransition, which stops any running transition, so only one animation drives the monolith
 * at a time. ResetTo stops it and snaps to a height. Each coroutine snaps to its end pose and
 * clears the transition handle when it finishes. OnDisable stops the particles and the running
 * transition.
 */
using System.Collections;
using UnityEngine;

public class Monolith : MonoBehaviour
{
    public float warpDuration;
    public Vector3 warpFinalPosition;
    public Vector3 warpInitialScale;
    public Vector3 warpIntermediateScale;
    public Vector3 warpFinalScale;
    public Transform monolith;
    public Renderer monolithRenderer;
    public ParticleSystem raiseFallParticleSystem;

    /// <summary>
    /// Found on enable; the raise/fall and bash coroutines move its transform, so they need a Level
    /// in the scene.
    /// </summary>
    private Level level;
    private IEnumerator transition;

    private void OnEnable()
    {
        level = FindObjectOfType<Level>();
    }

    private void OnDisable()
    {
        level = null;

        if (raiseFallParticleSystem)
        {
            raiseFallParticleSystem.Stop();
        }

        StopTransition();
    }

    public void ResetTo(float y)
    {
        StopTransition();

        monolith.localPosition = new Vector3(0, y, 0);
        monolith.localScale = Vector3.one;
    }

    public void Bash(float fromToY, float bashY, float delay, float duration)
    {
        StartTransition(BashTransition(fromToY, bashY, delay, duration));
    }

    public void Transition(float fromY, float toY, float delay, float duration)
    {
        StartTransition(RaiseFallTransition(fromY, toY, delay, duration));
    }

    public void Warp(float delay)
    {
        // The start position is captured when Warp is called, not when the delay ends.
        StartTransition(WarpTransition(warpInitialScale, warpIntermediateScale, warpFinalScale, monolith.localPosition, warpFinalPosition, delay, warpDuration));
    }

    public void SetMaterial(Material material)
    {
        monolithRenderer.sharedMaterial = material;
    }

    public void ReverseTransmission()
    {
        // Assigning the shared material and then reading material gives the renderer its own
        // instance, so the negative multiplier reverses only this monolith's shader effect.
        monolithRenderer.material = monolithRenderer.sharedMaterial;

        monolithRenderer.material.SetFloat("_timemultiplier", -1);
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

    private IEnumerator RaiseFallTransition(float initialY, float finalY, float delay, float duration)
    {
        // Starting the clock at -delay folds the delay into the same timer, so any overshoot past
        // zero carries into the motion.
        float time = -delay;

        while (time < 0)
        {
            time += Time.deltaTime;
            yield return null;
        }

        if (raiseFallParticleSystem)
        {
            raiseFallParticleSystem.Play();
        }

        while (time <= duration)
        {
            time += Time.deltaTime;
            // Clamped at 0 only; after the loop the pose is snapped to finalY.
            float percentage = Mathf.Max(0, time / duration);
            monolith.localPosition = new Vector3(0, Mathf.Lerp(initialY, finalY, Easing.Quadratic.InOut(percentage)), 0);

            // The level shakes from two sines at 5 and 15 half-turns over the move, each 0.02
            // high, giving at most ±0.04. Both are zero at percentage 0 and 1, so the level
            // settles flat.
            level.transform.localPosition = new Vector3(0, (Mathf.Sin(percentage * Mathf.PI * 5) + Mathf.Sin(percentage * Mathf.PI * 15)) * 0.02f, 0);

            yield return null;
        }

        monolith.localPosition = new Vector3(0, finalY, 0);
        level.transform.localPosition = new Vector3();

        if (raiseFallParticleSystem)
        {
            raiseFallParticleSystem.Stop();
        }

        transition = null;
    }

    private IEnumerator BashTransition(float initialY, float bashY, float delay, float duration)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (raiseFallParticleSystem)
        {
            raiseFallParticleSystem.Play();
        }

        float time = 0;

        bool emitted = false;

        while (time < duration)
        {
            time += Time.deltaTime;
            float percentage = time / duration;

            // Ten particles burst once, at the midpoint where the monolith reaches its closest
            // approach to bashY.
            if (raiseFallParticleSystem != null && !emitted && percentage >= 0.5f)
            {
                emitted = true;
                raiseFallParticleSystem.Emit(10);
            }

            // This triangle profile is 0 at the start, 0.45 at the midpoint and 0 again at the
            // end. For example, percentage 0.25 gives (0.5 - 0.25) * 0.9 = 0.225. With cubic
            // ease-in, the peak goes only 0.45^3 ≈ 0.091 of the way to bashY.
            float monolithHalfPercentage = (0.5f - Mathf.Abs(0.5f - Mathf.Clamp01(percentage))) * 0.9f;
            monolith.localPosition = new Vector3(0, Mathf.Lerp(initialY, bashY, Easing.Cubic.In(monolithHalfPercentage)), 0);

            // The level follows the same curve 0.1 later, so it is struck after the monolith and
            // is still returning when the loop ends. The snap below resets it.
            float levelHalfPercentage = (0.5f - Mathf.Abs(0.5f - Mathf.Clamp01(percentage - 0.1f))) * 0.9f;

            level.transform.localPosition = new Vector3(0, Mathf.Lerp(initialY, bashY, Easing.Cubic.In(levelHalfPercentage)), 0);

            yield return null;
        }

        monolith.localPosition = new Vector3(0, initialY, 0);
        level.transform.localPosition = new Vector3();

        if (raiseFallParticleSystem)
        {
            raiseFallParticleSystem.Stop();
        }

        transition = null;
    }

    private IEnumerator WarpTransition(Vector3 initialScale, Vector3 intermediateScale, Vector3 finalScale, Vector3 initialPosition, Vector3 finalPosition, float delay, float duration)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        float time = 0;

        while (time < duration)
        {
            time += Time.deltaTime;
            // The eased value splits the warp in two halves. The first half only scales toward the
            // intermediate scale. The second half scales to the final scale and moves to the final
            // position.
            float percentage = Easing.Cubic.In(time / duration);

            if (percentage < 0.5f)
            {
                monolith.localScale = Vector3.Lerp(initialScale, intermediateScale, percentage * 2f);
            }
            else
            {
                monolith.localScale = Vector3.Lerp(intermediateScale, finalScale, (percentage - 0.5f) * 2f);
                monolith.localPosition = Vector3.Lerp(initialPosition, finalPosition, (percentage - 0.5f) * 2f);
            }

            yield return null;
        }

        monolith.localScale = finalScale;
        transition = null;
    }
}
