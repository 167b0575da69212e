/*
 * Drives the credits scene. Once Progress has loaded, it hides or slimes carriages to match the
 * saved final train. It hides the driver if the secret ending was earned. It can play a staggered
 * warp-out animation of the train. The exit button, the Cancel input and the end of the credit
 * fade all lead to one guarded Exit, which returns to level select.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(FadeBetweenCredits))]
public class Credits : MonoBehaviour
{
    public static bool warp = false;
    public Sounds sounds;
    public CanvasGroup buttons;
    public CanvasGroup text;
    public Button exit;
    public Locomotive locomotive;
    public Carriage[] carriages;
    public float warpDuration;
    public float warpInitialDelay;
    public float warpDelayBetweenCarriages;
    public Vector3 warpFinalPosition;
    public Vector3 warpInitialScale;
    public Vector3 warpIntermediateScale;
    public Vector3 warpFinalScale;

    private AudioSource audio;
    private FadeBetweenCredits fadeBetweenCredits;
    private FatController controller;
    private Progress progress;
    private bool exiting = false;

    private void Awake()
    {
        audio = GetComponent<AudioSource>();
        fadeBetweenCredits = GetComponent<FadeBetweenCredits>();
    }

    private void OnEnable()
    {
        // Both the button and the end of the fade route to Exit, and the exiting flag there stops
        // a second call.
        exit.onClick.AddListener(Exit);
        fadeBetweenCredits.onComplete.AddListener(Exit);
    }

    private void OnDisable()
    {
        exit.onClick.RemoveListener(Exit);
        fadeBetweenCredits.onComplete.RemoveListener(Exit);
    }

    private void Start()
    {
        controller = FindObjectOfType<FatController>();
        progress = FindObjectOfType<Progress>();
        exiting = false;

        // Setup reads saved progress, so it runs now if Progress is ready. Otherwise it polls once
        // per frame until it is.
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
        SetupTrain();
        HideDriverIfSecretsCompleted();
    }

    private void SetupTrain()
    {
        // A null train leaves every carriage in its scene state.
        List<GameState.FinalTrainCarriageState> train = progress.GetFinalTrain();
        if (train == null)
        {
            return;
        }

        // Carriages beyond the saved list keep their scene state. States other than Hidden and
        // ShownAndSlimed also leave the carriage as it is.
        for (int i = 0; i < carriages.Length; i++)
        {
            if (i >= train.Count)
            {
                break;
            }

            switch (train[i])
            {
                case GameState.FinalTrainCarriageState.Hidden:
                    carriages[i].gameObject.SetActive(false);
                    break;
                case GameState.FinalTrainCarriageState.ShownAndSlimed:
                    carriages[i].SlimedImmediately();
                    break;
            }
        }
    }

    /// <summary>
    /// The start times add up. For example, with an initial delay of 1, a music delay of 0.5 and a
    /// 0.2 gap, the locomotive starts at 1.5 s and the carriages start at 1.7 s, 1.9 s and so on.
    /// </summary>
    public void SetupWarp()
    {
        float runningDelay = warpInitialDelay + sounds.creditsMusicDelay;
        StartCoroutine(WarpTransition(locomotive.transform, warpInitialScale, warpIntermediateScale, warpFinalScale, Vector3.zero, warpFinalPosition, runningDelay, warpDuration));

        foreach (Carriage carriage in carriages)
        {
            runningDelay += warpDelayBetweenCarriages;
            StartCoroutine(WarpTransition(carriage.transform, warpInitialScale, warpIntermediateScale, warpFinalScale, Vector3.zero, warpFinalPosition, runningDelay, warpDuration));
        }
    }

    private void HideDriverIfSecretsCompleted()
    {
        if (progress.HasCompletedFinalLevelWithFourMonoliths())
        {
            locomotive.driver.gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        UpdateInput();
    }

    private void UpdateInput()
    {
        // Exit turns this off, so Cancel is ignored once leaving has begun.
        if (!buttons.interactable)
        {
            return;
        }

        if (Input.GetButtonUp("Cancel"))
        {
            Exit();
        }
    }

    private void Exit()
    {
        // This runs at most once, whichever of the button, Cancel or the fade fires first.
        if (exiting)
        {
            return;
        }

        exiting = true;
        buttons.interactable = false;
        controller.ShowLevelSelect();
    }

    private IEnumerator WarpTransition(Transform target, Vector3 initialScale, Vector3 intermediateScale, Vector3 finalScale, Vector3 initialPositionOffset, Vector3 finalPositionOffset, float delay, float duration)
    {
        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }
        
        sounds.Play(sounds.train_warp, audio);

        float time = 0.0f;

        while (time < duration)
        {
            time += Time.deltaTime;

            // Eased progress drives two phases. In the first half, only the scale moves from
            // initial to intermediate.
            float percentage = Easing.Cubic.In(time / duration);

            if (percentage < 0.5f)
            {
                target.localScale = Vector3.Lerp(initialScale, intermediateScale, percentage * 2f);
            }
            else
            {
                target.localScale = Vector3.Lerp(intermediateScale, finalScale, (percentage - 0.5f) * 2f);
                // The position is added to every frame rather than set. The movement therefore
                // builds up, with each frame adding a growing fraction of finalPositionOffset.
                target.position += Vector3.Lerp(initialPositionOffset, finalPositionOffset, (percentage - 0.5f) * 2f);
            }

            yield return null;
        }

        // The time can pass the duration on the last frame, so the scale is snapped to its final
        // value before the object is hidden.
        target.localScale = finalScale;
        target.gameObject.SetActive(false);
    }
}
