/*
 * Stores audio clips with per-entry volumes and plays them on whichever AudioSource the caller
 * passes in. Each volume is a 0–1 slider, not a raw gain: it is mapped onto a decibel scale
 * dynamicRange deep and then turned into linear gain. Array overloads pick one entry at random.
 * Loop and PlayAfter assign the clip to the source itself, while Play fires one-shots that can
 * overlap.
 */
using UnityEngine;

public class Sounds : ScriptableObject
{
	[System.Serializable]
	public class SoundsEntry
	{
		public AudioClip clip;
		[Range(0, 1)]
		public float volume = 1;
	}

	[Header("Music")]
	[Range(0, 1)]
	public float ambienceVolumeWhilePlaying = 0.35f;
	public float ambienceFadeInDuration = 1;
	public float ambienceFadeOutDuration = 1;
	public float overlayFadeInDuration = 0.7f;
	public float overlayFadeOutDuration = 0.7f;
	public float creditsToLevelSelectFadeDuration = 1;
	public float levelSelectToCreditsFadeDuration = 1;
	public float levelToLevelSelectFadeDuration = 1;
	/// <summary>
	/// Decibels of cut applied at volume 0; with 40, volume 0.5 gives -20 dB, a gain of 0.1. At 0,
	/// every volume plays at full gain.
	/// </summary>
	[Range(0, 80)]
	public float dynamicRange;

	public SoundsEntry music_menu;
	public SoundsEntry[] music_level_ambience;
	public SoundsEntry music_play_overlay;
	public SoundsEntry music_credits;

	[Header("Sounds")]
	public SoundsEntry[] track_create;
	public SoundsEntry[] track_remove;
	public SoundsEntry[] track_create_wormhole;
	public SoundsEntry[] track_remove_wormhole;

	public SoundsEntry[] train_starting;
	public SoundsEntry train_going;
	public SoundsEntry[] train_stopping;
	public SoundsEntry train_moving_into_wormhole;
	public SoundsEntry train_warp;

	public SoundsEntry[] alien_boarding_tall;
	public SoundsEntry[] alien_alighting_tall;
	public SoundsEntry[] alien_bouncing_tall;
	public SoundsEntry[] alien_refusing_tall;
	public SoundsEntry[] alien_squash_tall;
	public SoundsEntry[] alien_unsquash_tall;

	public SoundsEntry[] alien_boarding_spider;
	public SoundsEntry[] alien_alighting_spider;
	public SoundsEntry[] alien_bouncing_spider;
	public SoundsEntry[] alien_refusing_spider;
	public SoundsEntry[] alien_squash_spider;
	public SoundsEntry[] alien_unsquash_spider;

	public SoundsEntry[] alien_boarding_blob;
	public SoundsEntry[] alien_alighting_blob;
	public SoundsEntry[] alien_bouncing_blob;
	public SoundsEntry[] alien_squash_blob;
	public SoundsEntry[] alien_unsquash_blob;

	public SoundsEntry[] box_open;
	public SoundsEntry[] house_appearing_home;
	public SoundsEntry[] house_appearing_restaurant;
	public SoundsEntry[] house_appearing_garden;

	public SoundsEntry[] menu_start;
	public SoundsEntry[] menu_stop;
	public SoundsEntry[] menu_resume;
	public SoundsEntry[] menu_fastforward;
	public SoundsEntry[] menu_undo;
	public SoundsEntry[] menu_redo;
	public SoundsEntry[] menu_reset;
	public SoundsEntry[] menu_levelselect;
	public SoundsEntry[] levelselect_open_level;
    public SoundsEntry levelselect_unlocked_new_pack;
	public SoundsEntry[] level_start;
	public SoundsEntry[] level_complete;
	public SoundsEntry[] level_failed;
	public SoundsEntry[] train_interrupted;
	public SoundsEntry[] door_open;
	public SoundsEntry[] door_close;
	public SoundsEntry demo_auto_reset_prompt;

	public SoundsEntry squash;
	public SoundsEntry unsquash;

	public SoundsEntry monolith_lower;
	public SoundsEntry monolith_light;
	public SoundsEntry monolith_peek;
	public SoundsEntry monolith_pulse;
	public SoundsEntry monolith_raise;
	public SoundsEntry monolith_warp;
	public SoundsEntry monolith_squash;
	public SoundsEntry monolith_unsquash;

	public float creditsMusicDelay;

	public void Play(SoundsEntry sound, AudioSource source)
	{
		// A missing entry or clip is a silent no-op, so unassigned sounds can be left empty.
		if (sound == null || sound.clip == null)
			return;

		source.PlayOneShot(sound.clip, PercentageToLinear(sound.volume));
	}

	public void Play(SoundsEntry[] list, AudioSource source)
	{
		// An empty array does nothing, but a null array throws here.
		if (list.Length == 0)
			return;

		// The integer Random.Range excludes its maximum, so every index from 0 to Length-1 can be
		// chosen.
		Play(list[Random.Range(0, list.Length)], source);
	}

	public void PlayAfter(SoundsEntry sound, AudioSource source, float delay)
	{
		// This replaces the source's clip, and the volume set after scheduling still applies
		// before playback starts.
		source.clip = sound.clip;
		source.PlayDelayed(delay);
		source.volume = PercentageToLinear(sound.volume);
	}

	public void Loop(SoundsEntry sound, AudioSource source, bool seamless = false)
	{
		source.clip = sound.clip;

		// Offsets the start by the game clock, so loops restarted later stay in phase; at 95 s
		// with a 30 s clip, playback starts at 5 s.
		if (seamless)
			source.time = Time.time % sound.clip.length;

		source.Play();
		source.loop = true;
		source.volume = PercentageToLinear(sound.volume);
	}

	public void Loop(SoundsEntry[] list, float volume, AudioSource source, bool seamless = false)
	{
		if (list.Length == 0)
			return;

		Loop(list[Random.Range(0, list.Length)], source, seamless);
		source.volume = PercentageToLinear(volume);
	}

	public float DecibelsToLinear(float decibels)
	{
		// Turns decibels into amplitude: -20 dB gives 0.1, and 0 dB gives 1.
		return Mathf.Pow(10, decibels / 20);
	}

	public float LinearToDecibels(float linear)
	{
		// Log10 is undefined at zero, so silence is floored at -144 dB.
		if (linear <= 0)
			return -144;

		return 20 * Mathf.Log10(linear);
	}

	public float DecibelsToPercentage(float decibels)
	{
		// Inverse of PercentageToDecibels; with a range of 40, -20 dB gives 0.5.
		return 1 + decibels / dynamicRange;
	}

	public float PercentageToDecibels(float percentage)
	{
		return (1 - percentage) * -dynamicRange;
	}

	public float LinearToPercentage(float linear)
	{
		return DecibelsToPercentage(LinearToDecibels(linear));
	}

	/// <summary>
	/// Example with a range of 40: volume 0.75 maps to -10 dB, then to about 0.316 gain; volume 1
	/// always maps to 1.
	/// </summary>
	public float PercentageToLinear(float percentage)
	{
		return DecibelsToLinear(PercentageToDecibels(percentage));
	}
}
