using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OpenAnimation : MonoBehaviour
{
    Transform[] allChildren;
    Animator anim;
    float opacity1;
    float opacity2;
    Tweener opacity1Tween;
    Tweener opacity2Tween;
    bool trigger1;
    bool trigger2;

    void Start()
    {
        allChildren = GetComponentsInChildren<Transform>();
        anim = transform.GetComponent<Animator>();
        opacity1 = 1;
        opacity2 = 1;
    }

    void Update()
    {
        foreach (Transform child in allChildren)
        {
            if (child.GetComponent<Renderer>() != null)
            {
                if (child.name == "sticker")
                {
                    child.GetComponent<Renderer>().material.SetFloat("_opacity", opacity2);
                }
                else
                {
                    child.GetComponent<Renderer>().material.SetFloat("_opacity", opacity1);
                }
            }
        }

        if (anim.GetBool("passenger"))
        {
            if (!trigger1)
            {
                StartCoroutine("TapeFadeAway");
                trigger1 = true;
            }
        }
        else
        {
            if (trigger1)
            {
                StopCoroutine("TapeFadeAway");
                opacity1Tween.Kill();
                opacity2Tween.Kill();
                opacity1 = 1;
                opacity2 = 1;
                trigger1 = false;
            }
        }

        if (anim.GetBool("building"))
        {
            if (!trigger2)
            {
                StartCoroutine("Poof");
                trigger2 = true;
            }
        }
        else
        {
            if (trigger2)
            {
                StopCoroutine("Poof");
                transform.GetComponent<ParticleSystem>().Stop();
                trigger2 = false;
            }
        }
    }

    IEnumerator TapeFadeAway()
    {
        yield return new WaitForSeconds(0.15f);
        opacity2Tween = DOTween.To(() => opacity2, x => opacity2 = x, 0f, 0.5f);

        yield return new WaitForSeconds(0.4f);
        opacity1Tween = DOTween.To(() => opacity1, x => opacity1 = x, 0f, 0.5f);
    }

    IEnumerator Poof()
    {
        yield return new WaitForSeconds(0.35f);
        transform.GetComponent<ParticleSystem>().Emit(20);
    }

    public void StopAndReset()
    {
        StopCoroutine("TapeFadeAway");
        StopCoroutine("Poof");
        transform.GetComponent<ParticleSystem>().Clear();

        if (opacity1Tween != null)
        {
            opacity1Tween.Kill();
            opacity1Tween = null;
        }

        if (opacity2Tween != null)
        {
            opacity2Tween.Kill();
            opacity2Tween = null;
        }

        opacity1 = 1;
        opacity2 = 1;
        trigger1 = false;
        trigger2 = false;
    }
}
