/*
 * On the macOS player only, polls the full-screen flag at the end of every frame while this
 * component is enabled. Each time the flag turns on, it resets the resolution to the display's
 * current resolution.
 */
using System.Collections;
using UnityEngine;

public class FixFullScreenResolution : MonoBehaviour
{
	void OnEnable()
	{
		if (Application.platform == RuntimePlatform.OSXPlayer)
		{
			StartCoroutine(FixResolution());
		}
	}
	
	IEnumerator FixResolution()
	{
		// Starting at false means a window already full screen when enabled gets its resolution
		// set on the first pass.
		bool previousFullScreen = false;
		while (enabled)
		{
			if (Screen.fullScreen != previousFullScreen)
			{
				if (Screen.fullScreen)
				{
					Resolution resolution = Screen.currentResolution;
					Screen.SetResolution(resolution.width, Screen.currentResolution.height, true);
				}
				previousFullScreen = Screen.fullScreen;
			}
			yield return new WaitForEndOfFrame();
		}
	}
}
