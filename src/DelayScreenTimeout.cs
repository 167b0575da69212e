/*
 * On Android, keeps the screen from sleeping while a touch or the primary button is held. After
 * release it restores the system timeout once a real-time delay has passed. Pausing the app or
 * disabling the component restores the timeout at once. On other platforms the object deactivates
 * itself.
 */
using System.Collections;
using UnityEngine;

public class DelayScreenTimeout : MonoBehaviour
{
    public float delay;

    private void Awake()
    {
        if (Application.platform != RuntimePlatform.Android)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnDisable()
    {
        EnableScreenTimeout();
    }

    private void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            EnableScreenTimeout();
        }
    }

    private void Update()
    {
        if (Input.GetMouseButtonDown(0))
        {
            DisableScreenTimeout();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            // The coroutine is started by name, so the name-based StopCoroutine calls can cancel a
            // pending restore when a new press arrives.
            StartCoroutine("EnableScreenTimeoutAfterDelay");
        }
    }

    private void DisableScreenTimeout()
    {
        StopCoroutine("EnableScreenTimeoutAfterDelay");
        // Any pending restore is cancelled first, so a restore scheduled by an earlier release
        // cannot end this hold.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void EnableScreenTimeout()
    {
        StopCoroutine("EnableScreenTimeoutAfterDelay");
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private IEnumerator EnableScreenTimeoutAfterDelay()
    {
        // Real-time waiting is unaffected by Time.timeScale, so the delay holds even while
        // gameplay is paused.
        yield return new WaitForSecondsRealtime(delay);
        EnableScreenTimeout();
    }
}
