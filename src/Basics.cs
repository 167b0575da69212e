/*
 * Starts two endless yoyo tweens when the scene starts. Each cube moves by (-2, 2, 0) from where
 * it starts over one second, then back, using two different DOTween call styles.
 */
using DG.Tweening;
using UnityEngine;

public class Basics : MonoBehaviour
{
    public Transform cubeA;
    public Transform cubeB;

    private void Start()
    {
        // The first two arguments turn off tween recycling and turn on safe mode. Only errors are
        // logged.
        DG.Tweening.DOTween.Init(false, true, DG.Tweening.LogBehaviour.ErrorsOnly);

        cubeA.DOMove(new Vector3(-2, 2, 0), 1.0f).SetRelative().SetLoops(-1, DG.Tweening.LoopType.Yoyo);
        // This is the same motion as cubeA, but written with a getter and setter pair. SetRelative
        // treats the target as an offset from the position read when the tween starts.
        DG.Tweening.DOTween.To(() => cubeB.position, x => cubeB.position = x, new Vector3(-2, 2, 0), 1.0f).SetRelative().SetLoops(-1, DG.Tweening.LoopType.Yoyo);
    }
}
