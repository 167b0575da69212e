/*
 * Reduced menu that reuses OptionsMenu's fades and centring: Awake only deactivates the object,
 * Setup does nothing, and once enabled only the clear-progress and unlock-all-levels buttons are
 * wired, with clear progress running without a confirmation step.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class OptionsMenuDemo : OptionsMenu
{
	public CanvasGroup unlockAllLevelsHeader;
	public CanvasGroup clearProgressHeader;
	
	public OptionsMenu defaultOptionsMenu;
	public Button unlockAllLevelsButton;
	
	protected override void Awake()
	{
		gameObject.SetActive(false);
	}
	
	protected override void Setup()
	{
		// Don't do anything, we're accessing the menu from a different game state
	}
	
	protected override void OnEnable()
	{
		openClearProgress.onClick.AddListener(ClearProgress);
		unlockAllLevelsButton.onClick.AddListener(EnableUnlockAllLevels);

		SetGroupActive(unlockAllLevelsHeader);
		SetGroupActive(clearProgressHeader);
		CenterOn(topLevelMenu, 0);
		StartCoroutine(LayoutConnectionLines(GetComponentsInChildren<ConnectionLine>()));
	}
	
	protected override void OnDisable()
	{
		openClearProgress.onClick.RemoveListener(ClearProgress);
		unlockAllLevelsButton.onClick.RemoveListener(EnableUnlockAllLevels);
	}
	
	/// <summary>
	/// Every back action closes the whole menu, since no submenu opens here.
	/// </summary>
	protected override void CloseSubmenu()
	{
		levelSelect.CloseMenu();
	}
	
	void EnableUnlockAllLevels()
	{
		SetUnlockAllLevelsTo(true);
	}
}
