/*
 * Inspector-assigned references for the in-level UI: two canvas groups, simulation and
 * undo/reset/return buttons, and a level-name text label.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LevelUI : MonoBehaviour
{
    public CanvasGroup buttons;
    public CanvasGroup titleScreen;

    public Button fastForwardSimulation;
    public Button resumeSimulation;
    public Button startSimulation;
    public Button stopSimulation;
    public Button undo;
    public Button resetLevel;
    public Button returnToLevelSelect;

    public TextMeshProUGUI levelName;
}
