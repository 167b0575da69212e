/*
 * Builds and plays a DOTween sequence on target. It moves up while rotating, then squashes in Y. A
 * sideways move spans the whole sequence, and the sequence yoyos over four loops.
 */
using DG.Tweening;
using UnityEngine;

public class Sequences : MonoBehaviour
{
    public Transform target;

    private void Start()
    {
        DG.Tweening.Sequence sequence = DG.Tweening.DOTween.Sequence();
        sequence.Append(target.DOMoveY(2.0f, 1.0f));
        sequence.Join(target.DORotate(new Vector3(0.0f, 135.0f, 0.0f), 1.0f, DG.Tweening.RotateMode.Fast));
        sequence.Append(target.DOScaleY(0.2f, 1.0f));
        // Duration(true) includes loops, but the loops are set afterwards, so here it is 1 + 1 = 2
        // s. The X move therefore runs alongside both steps.
        sequence.Insert(0.0f, target.DOMoveX(4, sequence.Duration(true)).SetRelative());
        sequence.SetLoops(4, DG.Tweening.LoopType.Yoyo);
    }
}
