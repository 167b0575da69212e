/*
 * Animates a beam transform between initialScale and the scale it had at Awake. AnimateIn shows
 * the beam and grows it with a bounce ease; AnimateOut shrinks it with a cubic ease after an
 * optional delay, then hides it. Only one transition coroutine runs at a time: starting one stops
 * the last, and disabling stops it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Beam : MonoBehaviour {
    public Transform beam;
    public Renderer beamRenderer;
    public float duration;
    public Vector3 initialScale;

    /// <summary>
    /// Authored scale captured at Awake; AnimateIn ends on it and Show resets to it.
    /// </summary>
    private Vector3 idealScale;

    private void Awake() {
        idealScale = beam.localScale;
    }

    private void OnDisable() {
        StopTransition();
    }

    public void SetMaterial(Material material) {
        beamRenderer.sharedMaterial = material;
    }

    public void AnimateIn() {
        Show();
        StartTransition(AnimateInTransition());
    }

    public void AnimateOut(float delay = 0) {
        StartTransition(AnimateOutTransition(delay));
    }

    public void Show() {
        beam.gameObject.SetActive(true);
        ResetToIdealScale();
    }

    public void Hide() {
        beam.gameObject.SetActive(false);
    }

    private void ResetToIdealScale() {
        beam.localScale = idealScale;
    }

    IEnumerator AnimateInTransition() {
        float elapsed = 0;
        // t can pass 1 on the last step, and the assignment after the loop snaps to the exact end
        // scale; with zero duration the loop is skipped.
        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            beam.localScale = Vector3.Lerp(initialScale, idealScale, Easing.Bounce.In(t));
            yield return null;
        }
        beam.localScale = idealScale;
    }

    IEnumerator AnimateOutTransition(float delay) {
        if (delay > 0) {
            yield return new WaitForSeconds(delay);
        }
        float elapsed = 0;
        while (elapsed < duration) {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            beam.localScale = Vector3.Lerp(idealScale, initialScale, Easing.Cubic.In(t));
            yield return null;
        }
        beam.localScale = initialScale;
        Hide();
    }

    #region Transitions
    IEnumerator transition;
    void StartTransition(IEnumerator coroutine) {
        StopTransition();
        // Keeps the enumerator so StopTransition can stop this exact coroutine.
        StartCoroutine(transition = coroutine);
    }

    void StopTransition() {
        if (transition != null) {
            StopCoroutine(transition);
        }
        transition = null;
    }
    #endregion
}
