/*
 * Deactivates its own GameObject on Awake, so it and its children stay hidden at runtime.
 */
using UnityEngine;

public class DemoOnly : MonoBehaviour
{
    private void Awake()
    {
        gameObject.SetActive(false);
    }
}
