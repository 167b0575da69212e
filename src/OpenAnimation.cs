/*
 * Plays a reveal effect driven by two Animator bools. Every frame it writes two opacity values
 * into the _opacity property of each renderer in its hierarchy: stickerOpacity for children named
 * sticker and otherOpacity for the rest. When passenger turns true it starts a timed fade of those
 * values to zero, and when building turns true it bursts particles. Turning either flag false
 * stops its coroutine and resets it, and StopAndReset clears both at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DG.Tweening;

public class OpenAnimation : MonoBehaviour
{
    /// <summary>
    /// Cached once in Start, so children added later are not faded; the array includes this
    /// object's own transform.
    /// </summary>
    Transform[] allChildren;
    Animator anim;
    float otherOpacity;
    float stickerOpacity;
    Tweener otherOpacityTween;
    Tweener stickerOpacityTween;
    bool tapeFadeStarted;
    bool poofStarted;

    void Start()
    {
        allChildren = GetComponentsInChildren<Transform>();
        anim = transform.GetComponent<Animator>();
        otherOpacity = 1;
        stickerOpacity = 1;
    }

    void Update()
    {
        foreach (Transform child in allChildren)
        {
            if (child.GetComponent<Renderer>() != null)
            {
                if (child.name == "sticker")
                {
                    // Reading material gives each renderer its own material instance, so these
                    // writes leave the shared asset unchanged.
                    child.GetComponent<Renderer>().material.SetFloat("_opacity", stickerOpacity);
                }
                else
                {
                    child.GetComponent<Renderer>().material.SetFloat("_opacity", otherOpacity);
                }
            }
        }

        // The started flags turn each bool into an edge, so each coroutine starts once per true
        // period rather than every frame.
        if (anim.GetBool("passenger"))
        {
            if (!tapeFadeStarted)
            {
                // Started by name so that StopCoroutine with the same string can cancel it.
                StartCoroutine("TapeFadeAway");
                tapeFadeStarted = true;
            }
        }
        else
        {
            if (tapeFadeStarted)
            {
                StopCoroutine("TapeFadeAway");
                otherOpacityTween.Kill();
                stickerOpacityTween.Kill();
                otherOpacity = 1;
                stickerOpacity = 1;
                tapeFadeStarted = false;
            }
        }

        if (anim.GetBool("building"))
        {
            if (!poofStarted)
            {
                StartCoroutine("Poof");
                poofStarted = true;
            }
        }
        else
        {
            if (poofStarted)
            {
                StopCoroutine("Poof");
                transform.GetComponent<ParticleSystem>().Stop();
                poofStarted = false;
            }
        }
    }

    IEnumerator TapeFadeAway()
    {
        // The sticker starts fading at 0.15 s and the rest at 0.55 s, each over 0.5 s. The sticker
        // is gone by 0.65 s and everything by 1.05 s.
        yield return new WaitForSeconds(0.15f);
        stickerOpacityTween = DOTween.To(() => stickerOpacity, x => stickerOpacity = x, 0f, 0.5f);

        yield return new WaitForSeconds(0.4f);
        otherOpacityTween = DOTween.To(() => otherOpacity, x => otherOpacity = x, 0f, 0.5f);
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

        if (otherOpacityTween != null)
        {
            otherOpacityTween.Kill();
            otherOpacityTween = null;
        }

        if (stickerOpacityTween != null)
        {
            stickerOpacityTween.Kill();
            stickerOpacityTween = null;
        }

        otherOpacity = 1;
        stickerOpacity = 1;
        tapeFadeStarted = false;
        poofStarted = false;
    }
}
