/*
 * On enable, starts a looping coroutine that, after a random 0–5 s delay, toggles the _blink and
 * _blink2 shader floats on every listed renderer in a short staggered sequence, then waits 5–15 s
 * before repeating; disabling stops it.
 */
using UnityEngine;
using System.Collections;

public class Blinker : MonoBehaviour {

    public Renderer[] renderers;

    int _blink;
    int _blink2;

    void OnEnable() {
        _blink = Shader.PropertyToID("_blink");
        _blink2 = Shader.PropertyToID("_blink2");
        // Started by name so OnDisable can stop it by name; Random.Range gives each instance its
        // own first delay.
        StartCoroutine("Blink", Random.Range(0f, 5f));
    }

    void OnDisable() {
        StopCoroutine("Blink");
    }

    IEnumerator Blink(float initialDelay) {
        yield return new WaitForSeconds(initialDelay);
        for (;;) {
            // Staggered sequence: _blink on, _blink2 on 0.05 s later, _blink off 0.1 s after that,
            // then _blink2 off 0.05 s later.
            SetBlinkState(_blink, 1);
            yield return new WaitForSeconds(0.05f);
            SetBlinkState(_blink2, 1);
            yield return new WaitForSeconds(0.1f);
            SetBlinkState(_blink, 0);
            yield return new WaitForSeconds(0.05f);
            SetBlinkState(_blink2, 0);
            yield return new WaitForSeconds(Random.Range(5f, 15f));
        }
    }

    void SetBlinkState(int id, float state) {
        foreach (Renderer r in renderers) {
            // Sets the value on the renderer's material and, when the renderer has three or more
            // materials, also on the first three of them.
            r.material.SetFloat(id, state);
            if (r.materials.Length >= 3) {
                r.materials[0].SetFloat(id, state);
                r.materials[1].SetFloat(id, state);
                r.materials[2].SetFloat(id, state);
            }
        }
    }
}
