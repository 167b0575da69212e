/*
 * Animates a door mesh through two blend shapes whose weights are kept in openState1 and
 * openState2 and written to the renderer every frame. OpenDoor and CloseDoor cancel any running
 * sequence and its tweens, then either snap to the end pose or start a coroutine that chains
 * DOTween tweens. The public open and close bools act as one-shot triggers that Update clears
 * after use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OpenDoors : MonoBehaviour
{
    public bool open;
    public bool close;
    float openState1;
    float openState2;
    SkinnedMeshRenderer skinnedMeshRenderer;
    IEnumerator transition;
    Tweener tween;
    Tweener tween2;

    void Start()
    {
        openState1 = 0;
        openState2 = 0;
        skinnedMeshRenderer = GetComponent<SkinnedMeshRenderer>();
    }

    void Update()
    {
        if (open)
        {
            OpenDoor();
            open = false;
        }

        if (close)
        {
            CloseDoor();
            close = false;
        }

        // openState1 drives blend shape 1 and openState2 drives blend shape 0. The open pose is 0
        // and 100, and the closed pose is 0 and 0.
        skinnedMeshRenderer.SetBlendShapeWeight(1, openState1);
        skinnedMeshRenderer.SetBlendShapeWeight(0, openState2);
    }

    public void OpenDoor(float duration = 1f)
    {
        StopTransition();
        tween.Kill();
        tween2.Kill();

        if (duration == 0)
        {
            openState1 = 0f;
            openState2 = 100f;
        }
        else
        {
            StartTransition(OpenDoorTransition(duration));
        }
    }

    public void CloseDoor(float duration = 1f)
    {
        StopTransition();
        tween.Kill();
        tween2.Kill();

        if (duration == 0)
        {
            openState1 = 0;
            openState2 = 0;
        }
        else
        {
            StartTransition(CloseDoorTransition(duration));
        }
    }

    private void StopTransition()
    {
        if (transition != null)
        {
            StopCoroutine(transition);
            transition = null;
        }
    }

    private void StartTransition(IEnumerator enumerator)
    {
        StartCoroutine(transition = enumerator);
    }

    IEnumerator OpenDoorTransition(float duration)
    {
        openState1 = 0f;
        openState2 = 0f;

        // Opening first pushes shape 1 to 100 over a third of the duration, then brings it back to
        // 0 while shape 2 opens over a quarter. With duration 1 that is 0.33 s, then 0.25 s.
        tween = DOTween.To(() => openState1, x => openState1 = x, 100f, duration / 3).SetEase(Ease.Linear);
        yield return new WaitForSeconds(duration / 3);

        tween2 = DOTween.To(() => openState2, x => openState2 = x, 100f, duration / 4).SetEase(Ease.Linear);
        tween = DOTween.To(() => openState1, x => openState1 = x, 0f, duration / 4).SetEase(Ease.Linear);

        // The tweens keep running after the coroutine ends; clearing the handle here only marks
        // the sequence as finished.
        StopTransition();
    }

    IEnumerator CloseDoorTransition(float duration)
    {
        openState1 = 0f;
        openState2 = 100f;

        // Closing starts both shapes at once: shape 2 falls to 0 over a quarter of the duration
        // while shape 1 swells to 100 over half. Shape 1 then bounces back to 0 over a third.
        tween2 = DOTween.To(() => openState2, x => openState2 = x, 0f, duration / 4).SetEase(Ease.InSine);
        tween = DOTween.To(() => openState1, x => openState1 = x, 100f, duration / 2).SetEase(Ease.OutSine);

        yield return new WaitForSeconds(duration / 2);
        tween = DOTween.To(() => openState1, x => openState1 = x, 0f, duration / 3).SetEase(Ease.OutBounce);

        StopTransition();
    }
}
