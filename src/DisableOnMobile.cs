/*
 * Deactivates its GameObject whenever it is enabled on a mobile platform, and does nothing
 * elsewhere.
 */
using UnityEngine;

public class DisableOnMobile : MonoBehaviour
{
    private void OnEnable()
    {
        if (Application.isMobilePlatform)
        {
            gameObject.SetActive(false);
        }
    }
}
