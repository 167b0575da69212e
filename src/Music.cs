/*
 * Fades music and ambience channels by driving each one's exposed audio-mixer volume parameter
 * rather than the AudioSource volume. Each fade is a coroutine on the wrapper, started through
 * this component, which first stops that channel's previous fade so two fades never drive one
 * parameter at once. Fades advance with unscaled time, so they keep running while the time scale
 * is zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Music : MonoBehaviour
{
    [Serializable]
    public class AudioSourceWithMixerVolumeParameter
    {
        public Sounds sounds;
        public AudioSource audio;
        public string volumeParameter;

        /// <summary>
        /// Handle of the running fade, kept so StopFade can cancel it before another fade starts.
        /// </summary>
        internal Coroutine fade;

        /// <summary>
        /// A 0–1 fraction, converted to and from decibels by the Sounds helper. Without an output
        /// mixer group it reads as 0 and writes are ignored.
        /// </summary>
        public float Volume {
            get {
                if (audio.outputAudioMixerGroup) {
                    float volumeDb;

                    audio.outputAudioMixerGroup.audioMixer.GetFloat(volumeParameter, out volumeDb);

                    return sounds.DecibelsToPercentage(volumeDb);
                }

                return 0f;
            }
            set {
                if (audio.outputAudioMixerGroup) {
                    float volumeDb = sounds.PercentageToDecibels(Mathf.Clamp01(value));

                    audio.outputAudioMixerGroup.audioMixer.SetFloat(volumeParameter, volumeDb);
                }
            }
        }

        /// <summary>
        /// Always ramps from 0 to 1 whatever the current level, and only changes the mixer
        /// parameter without starting playback. A zero duration sets 1 at once.
        /// </summary>
        internal IEnumerator FadeIn(float duration)
        {
            float elapsed = 0;

            while (elapsed < duration)
            {
                elapsed += Time.unscaledDeltaTime;

                Volume = Mathf.Clamp01(elapsed / duration);

                yield return null;
            }

            Volume = 1;
        }

        /// <summary>
        /// Fades from the current level to silence, then stops the audio source.
        /// </summary>
        internal IEnumerator FadeOut(float duration)
        {
            float initialVolume = Volume;

            {
                float elapsed = 0;

                while (elapsed < duration)
                {
                    elapsed += Time.unscaledDeltaTime;

                    float t = Mathf.Clamp01(elapsed / duration);

                    Volume = Mathf.Lerp(initialVolume, 0, t);

                    yield return null;
                }
            }

            Volume = 0;

            audio.Stop();
        }

        internal IEnumerator FadeTo(float finalVolume, float duration)
        {
            float initialVolume = Volume;

            {
                float elapsed = 0;

                while (elapsed < duration)
                {
                    elapsed += Time.unscaledDeltaTime;

                    float t = Mathf.Clamp01(elapsed / duration);

                    Volume = Mathf.Lerp(initialVolume, finalVolume, t);

                    yield return null;
                }
            }

            Volume = finalVolume;
        }
    }

    public AudioSourceWithMixerVolumeParameter menu;
    public AudioSourceWithMixerVolumeParameter ambience;
    public AudioSourceWithMixerVolumeParameter overlay;
    public AudioSourceWithMixerVolumeParameter credits;

    public void FadeIn(AudioSourceWithMixerVolumeParameter target, float duration)
    {
        StopFade(target);

        target.fade = StartCoroutine(target.FadeIn(duration));
    }

    public void FadeOut(AudioSourceWithMixerVolumeParameter target, float duration)
    {
        StopFade(target);

        target.fade = StartCoroutine(target.FadeOut(duration));
    }

    public void FadeTo(AudioSourceWithMixerVolumeParameter target, float volume, float duration)
    {
        StopFade(target);

        target.fade = StartCoroutine(target.FadeTo(volume, duration));
    }

    private void StopFade(AudioSourceWithMixerVolumeParameter target)
    {
        if (target.fade != null)
        {
            StopCoroutine(target.fade);

            target.fade = null;
        }
    }
}
