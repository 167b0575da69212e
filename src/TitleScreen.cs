/*
 * Title screen that shows either one play prompt or three save slot buttons, depending on how many
 * profiles exist. Setup picks the layout and re-runs on profiles.onChange, because the profiles
 * may not be loaded yet. Every way of opening a profile ends in Continue, which locks the screen
 * and hands control to the controller.
 */
using UnityEngine;
using UnityEngine.UI;

public class TitleScreen : MonoBehaviour
{

	public CanvasGroup group;
	public Button background;
	public Button close;

	public RectTransform container;
	public RectTransform content;

	public GameObject play;
	public GameObject slots;

	public Button slotA, slotB, slotC;
	public Text slotADescription, slotBDescription, slotCDescription;

	private FatController controller;
	private Profiles profiles;

	public static bool forceMultipleSlots;

	void Awake() {
		controller = FindObjectOfType<FatController>();
        profiles = FindObjectOfType<Profiles>();
	}

    void OnEnable() {
		background.onClick.AddListener(this.OpenDefaultSlot);
		close.onClick.AddListener(this.OpenDefaultSlot);

		slotA.onClick.AddListener(this.OpenSlotA);
		slotB.onClick.AddListener(this.OpenSlotB);
		slotC.onClick.AddListener(this.OpenSlotC);

        profiles.onChange.AddListener(this.Setup);

		Setup();

		// Zero offsets make the content rect fill its anchors again.
		this.content.offsetMax = Vector3.zero;
		this.content.offsetMin = Vector3.zero;
		group.interactable = true;
	}

         void OnDisable() {
		background.onClick.RemoveListener(this.OpenDefaultSlot);
		close.onClick.RemoveListener(this.OpenDefaultSlot);

		slotA.onClick.RemoveListener(this.OpenSlotA);
		slotB.onClick.RemoveListener(this.OpenSlotB);
		slotC.onClick.RemoveListener(this.OpenSlotC);

        profiles.onChange.RemoveListener(this.Setup);
	}

	void Start()
	{
        Setup();
	}

	void Setup() {
		if (!profiles.Loaded) {
			return;
		}

        // The static forceMultipleSlots can force the slot list even with one profile.
        if (forceMultipleSlots || profiles.Count > 1) {
			play.SetActive(false);
            slots.SetActive(true);
			// In slot mode, clicks on the background or close button must not open the default
			// profile.
			background.interactable = false;
			close.interactable = false;

			SetSlotDescription(slotADescription, profiles.Preview("profile_1"));
			SetSlotDescription(slotBDescription, profiles.Preview("profile_2"));
			SetSlotDescription(slotCDescription, profiles.Preview("profile_3"));
		} else {
			play.SetActive(true);
            slots.SetActive(false);
		    background.interactable = true;
		    close.interactable = true;
		}
	}

	void SetSlotDescription(Text text, Profiles.Profile profile) {
		// Slots that are missing or fresh show no description.
		if (profile == null || profile.fresh) {
			text.text = string.Empty;
		} else {
			text.text = profile.description;
		}
	}

	void OnGUI()
	{
		if (group.interactable && play.activeSelf) {
			var e = Event.current;
			// In play mode, any key released opens the default profile.
			if (e.type == EventType.KeyUp && Input.GetKeyUp(e.keyCode)) {
				OpenDefaultSlot();
			}
		}
	}

	void Continue() {
		forceMultipleSlots = false;
		// Stays non-interactable until the next OnEnable, so a second click or key press cannot
		// open a profile twice.
		group.interactable = false;
		controller.Continue();
	}

	void OpenDefaultSlot() {
		profiles.OpenDefault();
		Continue();
	}

	void OpenSlotA() {
		profiles.Open("profile_1");
		Continue();
	}

	void OpenSlotB() {
		profiles.Open("profile_2");
		Continue();
	}

	void OpenSlotC() {
		profiles.Open("profile_3");
		Continue();
	}
}
