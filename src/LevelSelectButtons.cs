/*
 * Inspector-assigned references to the level-select canvas groups and the title-screen and menu
 * buttons; it has no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

public class LevelSelectButtons : MonoBehaviour
{
    public CanvasGroup buttons;
    public CanvasGroup menu;
    public CanvasGroup menuButtons;
    public CanvasGroup titleScreen;

    public Button closeTitleScreen;
    public Button openMenu;
    public Button closeMenu;
}
