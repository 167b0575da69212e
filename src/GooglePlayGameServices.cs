/*
 * On Android it activates the Play Games platform and hands that platform's saved-game client to
 * Progress; other platforms do nothing.
 */
using GooglePlayGames;
using UnityEngine;

[RequireComponent(typeof(Config))]
public class GooglePlayGameServices : MonoBehaviour
{
    private void Awake()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            PlayGamesPlatform.Activate();
            GetComponent<Progress>().SavedGameClient = PlayGamesPlatform.Instance.SavedGame;
        }
    }
}
