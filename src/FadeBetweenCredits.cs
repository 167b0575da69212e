/*
 * Shows the credit pages one at a time, cross-fading from each to the next, and raises onComplete
 * once the last page has been shown for displayDuration; the last page stays visible. Unscaled
 * time keeps the pages in step with the music whatever timeScale the level left behind.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class FadeBetweenCredits : MonoBehaviour
{
    public CanvasGroup[] credits;
    public float initialDelay;
    public float fadeDuration = 1f;
    public float displayDuration = 4f;
    public UnityEvent onComplete;

    private void Start()
    {
        foreach (CanvasGroup page in credits)
        {
            page.alpha = 0f;
        }

        StartCoroutine(FadeBetween());
    }

    private IEnumerator FadeBetween()
    {
        if (initialDelay > 0)
        {
            yield return new WaitForSecondsRealtime(initialDelay);
        }

        CanvasGroup previous = null;

        foreach (CanvasGroup page in credits)
        {
            float time = 0f;

            while (time < fadeDuration)
            {
                time += Time.unscaledDeltaTime;

                float percentage = Mathf.Clamp01(Easing.Cubic.InOut(time / fadeDuration));

                page.alpha = percentage;

                if (previous)
                {
                    previous.alpha = 1f - percentage;
                }

                yield return null;
            }

            page.alpha = 1f;

            if (previous)
            {
                previous.alpha = 0f;
            }

            previous = page;

            yield return new WaitForSecondsRealtime(displayDuration);
        }

        onComplete.Invoke();
    }
}
