/*
 * Returns an idle kiosk demo to the title screen. Update watches the mouse: a press cancels the
 * countdown and a release starts it. After the first click, moving the mouse cancels the countdown
 * and holding it still restarts it. The coroutine, kept in countDown so it can be stopped, waits
 * silently and then shows a per-second warning before clearing progress.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class AutoReset : MonoBehaviour {
  public AudioSource audio;
  public FatController controller;
  public Progress progress;
  public Sounds sounds;

  public Image background;
  public Text text;

  public float totalTime;
  public float visibleTime;
  public string resetWarning;

  private IEnumerator countDown;
  private bool hasPressedMouseButtonSinceReset;
  private Vector2 previousMousePosition;

  private void OnEnable() {
    hasPressedMouseButtonSinceReset = false;
    StopCountDown();
  }

  private void OnDisable() {
    StopCountDown();
  }

  private void Update() {
    if (Input.GetMouseButtonDown(0)) {
      StopCountDown();
      hasPressedMouseButtonSinceReset = true;
    } else if (Input.GetMouseButtonUp(0)) {
      StartCountDown();
    } else if (hasPressedMouseButtonSinceReset && !Input.GetMouseButton(0)) {
      Vector2 mousePosition = Input.mousePosition;
      if (mousePosition != previousMousePosition) {
        // Mouse moved. Reset the ticker.
        if (countDown != null) {
          StopCountDown();
        }
        previousMousePosition = mousePosition;
      } else if (countDown == null) {
        // Mouse didn't move after pressing; start the ticker if not started already.
        StartCountDown();
      }
    }
  }

  private void StopCountDown() {
    if (countDown != null) {
      StopCoroutine(countDown);
      countDown = null;
    }

    background.gameObject.SetActive(false);
    text.gameObject.SetActive(false);
  }

  private void StartCountDown() {
    StopCountDown();
    StartCoroutine(countDown = CountDownToReset());
    // Recording the position here stops the next Update from seeing a move and cancelling the
    // countdown that was just started.
    previousMousePosition = Input.mousePosition;
  }

  private IEnumerator CountDownToReset() {
    float time = totalTime;
    while (time > visibleTime) {
      // Unscaled time keeps the countdown running even when Time.timeScale is zero.
      time -= Time.unscaledDeltaTime;
      yield return null;
    }

    background.gameObject.SetActive(true);
    text.gameObject.SetActive(true);

    float previousDisplayTime = float.PositiveInfinity;
    while (time > 0) {
      // Ceil shows whole seconds. With visibleTime 5, the text reads 5 at 4.98 seconds, then 4, 3,
      // 2 and 1, and each change replays the prompt sound.
      float displayTime = Mathf.Ceil(time);
      if (displayTime != previousDisplayTime) {
        text.text = string.Format(resetWarning, displayTime);
        sounds.Play(sounds.demo_auto_reset_prompt, audio);
        previousDisplayTime = displayTime;
      }

      time -= Time.unscaledDeltaTime;
      yield return null;
    }

    StopCountDown();
    ResetProgress();
  }

  private void ResetProgress() {
    progress.Clear();
    controller.ShowTitleScreen();
    hasPressedMouseButtonSinceReset = false;
  }
}
