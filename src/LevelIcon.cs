/*
 * Drives one level button on the map. SyncState shows the child objects and tints that match the
 * icon's LevelIconState, and takes sprites from the level's resolved color set. OnPointerUp
 * forwards left clicks on an enabled, interactable button as the level index. Assign index and
 * levels before calling SyncState, since it reads Metadata[index].
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[ExecuteInEditMode]
public class LevelIcon : MonoBehaviour, IPointerUpHandler
{
    /// <summary>
    /// Stays -1 until assigned; it is the level's position in the database's Metadata list.
    /// </summary>
    [HideInInspector] public int index = -1;
    [HideInInspector] public LevelDatabase levels;
    /// <summary>
    /// Selects which of the islands images stays active.
    /// </summary>
    [Range(0, 2)] public int island;

    [HideInInspector] public GameObject locked;
    [HideInInspector] public GameObject completed;
    [HideInInspector] public Image unlockedBackground;
    [HideInInspector] public Text unlockedText;
    [HideInInspector] public Text completedText;
    [HideInInspector] public Image dome;
    [HideInInspector] public Image[] islands;
    [HideInInspector] public Image lockIcon;
    [HideInInspector] public LevelIconState state;
    public bool boss;
    public bool hideInDemo;
    public LevelUnlockPrerequisiteLogicGate prerequisites;

    [HideInInspector] public RectTransform inRectTransform;
    [HideInInspector] public RectTransform outRectTransform;
    [HideInInspector] public RectTransform outSecondaryRectTransform;
    public bool autoCalculateAngles = true;
    public bool updateInOutTransforms = true;
    public Vector2 lineAnchorRadius;
    public float inAngle;
    public float outAngle = 180;
    public float outSecondaryAngle = 180;

    public Color disabledTint;

    public RuntimeAnimatorController yellowStarAnimatorController;
    public RuntimeAnimatorController whiteStarAnimatorController;
    public Animator animator;

    public Button button;
    public LevelIconUpEvent onPointerUp;

    public void SyncState()
    {
        locked.SetActive(state == LevelIconState.Locked);
        completed.SetActive(state == LevelIconState.Completed);
        unlockedBackground.gameObject.SetActive(state == LevelIconState.Unlocked);
        unlockedText.gameObject.SetActive(state == LevelIconState.Unlocked);
        completedText.gameObject.SetActive(state == LevelIconState.Completed);
        var color = levels.GetColor(index);
        var metadata = levels.Metadata[index];

        // Locked icons get disabledTint on the dome, islands and lock; other states stay white.
        var tint = state == LevelIconState.Locked ? disabledTint : Color.white;

        dome.sprite = color.dome;
        dome.color = tint;
        // Only the island whose index equals island stays active, but every entry gets its sprite
        // from color.islands, which needs at least as many sprites as there are islands.
        for (int i = 0; i < islands.Length; i++)
        {
            islands[i].gameObject.SetActive(i == island);
            islands[i].sprite = color.islands[i];
            islands[i].color = tint;
        }
        lockIcon.color = tint;

        unlockedText.text = metadata.label;
        completedText.text = metadata.label;

        // Boss levels are drawn at 1.5 times size in x and y.
        var scale = boss ? 1.5f : 1;
        transform.localScale = new Vector3(scale, scale, 1);
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        if (eventData.button != PointerEventData.InputButton.Left)
            return;
        if (button.enabled && button.IsInteractable())
        {
            onPointerUp.Invoke(index);
        }
    }

    /// <summary>
    /// A non-generic subclass so that Unity can serialize the int event in the inspector.
    /// </summary>
    [System.Serializable]
    public class LevelIconUpEvent : UnityEvent<int> { }
}
