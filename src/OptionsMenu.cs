/*
 * Runs the options menu. Awake hides controls the current platform lacks and adjusts layout
 * rotations. Start finds the shared Config, FatController, Profiles and Progress objects, and
 * Setup copies saved settings into the toggles and sliders once Progress has loaded. Each submenu
 * is a CanvasGroup whose interactable flag doubles as its open state: opening one fades the other
 * headers out with SetGroupInactive, fades it in with SetGroupActive and slides the container with
 * CenterOn onto its buttons. CloseSubmenu, reached from Cancel or a background click, steps back
 * one level at a time, and setting changes are written to Config or Progress and saved.
 */
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

[RequireComponent(typeof(HandleSelectableOuterHitbox))]
[RequireComponent(typeof(RectTransform))]
public class OptionsMenu : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerClickHandler
{
	/// <summary>
	/// Moved by CenterOn, which sets its anchoredPosition to the negative of the average position
	/// of the chosen buttons.
	/// </summary>
	public RectTransform container;
	
	/// <summary>
	/// Faded out and made non-interactable by ClearProgress and SwitchProfile before the title
	/// screen is shown.
	/// </summary>
	public CanvasGroup menu;
	public CanvasGroup buttons;
	
	/// <summary>
	/// Button sets averaged by GetButtonsCenter; only entries whose GameObject is active count, so
	/// buttons hidden in Awake don't pull the centre.
	/// </summary>
	public RectTransform[] topLevelMenu;
	public RectTransform[] settingsMenu;
	public RectTransform[] progressMenu;
	public RectTransform[] clearProgressMenu;
	public RectTransform[] aboutMenu;
	
	public CanvasGroup achievementsHeader;
	public Button openAchievements;
	public GameObject openAchievementsLoading;
	public CanvasGroup settingsHeader;
	public Button openSettings;
	public CanvasGroup aboutHeader;
	public Button openAbout;
	public CanvasGroup progressHeader;
	public Button openProgress;
	public CanvasGroup saveAndQuitHeader;
	public Button saveAndQuit;
	
	/// <summary>
	/// The submenu groups from here on are opened and closed with SetGroupActive and
	/// SetGroupInactive, and their interactable flag is what the OpenOrClose methods and
	/// CloseSubmenu test to decide whether a submenu is open.
	/// </summary>
	public CanvasGroup settings;
	public LayoutMenu settingsLayout;
	public Toggle toggleFullScreen;
	public Toggle allowPortrait;
	public Slider music;
	public Slider sounds;
	
	public CanvasGroup progressOptions;
	public LayoutMenu progressLayout;
	public Button openClearProgress;
	public CanvasGroup clearProgress;
	public Button yesClearProgress;
	public Button noClearProgress;
	public CanvasGroup otherProgressOptions;
	public Toggle cloudSave;
	public GameObject cloudSaveBox;
	public GameObject cloudSaveLoading;
	public Toggle unlockAllLevels;
	public Button switchProfile;
	
	public CanvasGroup about;
	public LayoutMenu aboutLayout;
	public Button moreGames;
	public Button rateTheGame;
	public Button credits;
	
	public ConnectionLine aboutToSettings;
	public ConnectionLine aboutToProgress;
	
	public Achievements achievements;
	public LevelSelect levelSelect;
	
	public string googlePlayId;
	public string iTunesId;
	
	/// <summary>
	/// Running CenterOn coroutine, kept so that a new CenterOn can stop it before starting another;
	/// cleared when it finishes.
	/// </summary>
	private IEnumerator centerOnTransition;
	
	/// <summary>
	/// Holds at most one fade coroutine per group; starting a new fade stops the old one so two
	/// coroutines never write the same group's alpha.
	/// </summary>
	Dictionary<CanvasGroup, Coroutine> groupActiveInactiveTransitions = new Dictionary<CanvasGroup, Coroutine>();
	
	Config config;
	FatController controller;
	Profiles profiles;
	protected Progress progress;
	
	/// <summary>
	/// Pending delayed save started by SaveConfig, restarted on every volume change.
	/// </summary>
	private IEnumerator saveConfig;
	
	HandleSelectableOuterHitbox handleSelectableOuterHitbox;
	
	protected virtual void Awake()
	{
		this.handleSelectableOuterHitbox = GetComponent<HandleSelectableOuterHitbox>();
		
		// With achievements supported the button stays and the aboutToSettings line is hidden
		// instead.
		if (!achievements.IsSupported())
		{
			openAchievements.gameObject.SetActive(false);
		}
		else
		{
			aboutToSettings.gameObject.SetActive(false);
		}
		
		// The portrait toggle is shown only on mobile devices whose model name doesn't contain
		// "iPad".
		if (!Application.isMobilePlatform || SystemInfo.deviceModel.Contains("iPad"))
		{
			allowPortrait.gameObject.SetActive(false);
		}

		// Mobile gets no full screen toggle or quit button; on desktop the aboutToProgress line is
		// hidden instead.
		if (Application.isMobilePlatform)
		{
			toggleFullScreen.gameObject.SetActive(false);
			saveAndQuit.gameObject.SetActive(false);
		}
		else
		{
			aboutToProgress.gameObject.SetActive(false);
		}

		if (Application.platform != RuntimePlatform.Android)
		{
			cloudSave.gameObject.SetActive(false);
		}
		
		if (Application.platform != RuntimePlatform.Android &&
		    Application.platform != RuntimePlatform.IPhonePlayer)
		{
			rateTheGame.gameObject.SetActive(false);
		}
		
		// These tests read activeSelf, so they see what the lines above just hid; they run in
		// order and later ones overwrite earlier values, so with both buttons hidden aboutLayout
		// ends at -13 while settingsLayout keeps 220 and progressLayout 105.
		if (!openAchievements.gameObject.activeSelf)
		{
			settingsLayout.rotationAtCenter = 220;
			aboutLayout.rotationAtCenter = -40;
		}
		
		if (!saveAndQuit.gameObject.activeSelf)
		{
			aboutLayout.rotationAtCenter = 35;
			progressLayout.rotationAtCenter = 105;
		}
		
		if (!openAchievements.gameObject.activeSelf &&
		    !saveAndQuit.gameObject.activeSelf)
		{
			aboutLayout.rotationAtCenter = -13;
		}
	}
	
	/// <summary>
	/// Runs after OnEnable, so the controls already carry the listeners added there by the time
	/// Setup runs.
	/// </summary>
	void Start()
	{
		config = FindObjectOfType<Config>();
		controller = FindObjectOfType<FatController>();
		profiles = FindObjectOfType<Profiles>();
		progress = FindObjectOfType<Progress>();
		
		var connectionLines = GetComponentsInChildren<ConnectionLine>();
		
		// A line stays only if both of its ends are still active after Awake; the others are
		// hidden instead of laid out.
		foreach (var connector in connectionLines)
		{
			if (!connector.start.gameObject.activeSelf ||
			    !connector.end.gameObject.activeSelf)
			{
				connector.gameObject.SetActive(false);
			}
			else
			{
				connector.Layout();
			}
		}
		
		// Setup reads Progress.UnlockAllLevels, so it waits for loading; SetupWhenReady polls once
		// per frame until Loaded is true.
		if (progress.Loaded)
		{
			Setup();
		}
		else
		{
			StartCoroutine(SetupWhenReady());
		}
	}
	
	IEnumerator SetupWhenReady()
	{
		while (!progress.Loaded)
		{
			yield return null;
		}
		
		Setup();
	}
	
	protected virtual void Setup()
	{
		// Listeners are detached while saved values are written, because setting isOn or value
		// raises onValueChanged and would call the setters and save again; they are attached again
		// afterwards.
		allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
		music.onValueChanged.RemoveListener(SetMusicVolumeTo);
		sounds.onValueChanged.RemoveListener(SetSoundsVolumeTo);
		
		allowPortrait.isOn = config.AllowPortrait;
		cloudSave.isOn = config.CloudSave;
		toggleFullScreen.isOn = Screen.fullScreen;
		unlockAllLevels.isOn = progress.UnlockAllLevels;
		music.value = config.MusicVolume;
		sounds.value = config.SoundsVolume;

		allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
		music.onValueChanged.AddListener(SetMusicVolumeTo);
		sounds.onValueChanged.AddListener(SetSoundsVolumeTo);
	}
	
	/// <summary>
	/// Every listener added here is removed in OnDisable, so re-enabling the menu doesn't stack
	/// handlers. The menu then resets to the top level with no animation: headers shown, the five
	/// submenu groups hidden, container centred on the top-level buttons.
	/// </summary>
	protected virtual void OnEnable()
	{
		// Loading indicators start hidden and the cloud-save box shown, whatever state the menu
		// was in when it was last disabled.
		openAchievementsLoading.SetActive(false);
		cloudSaveBox.SetActive(true);
		cloudSaveLoading.SetActive(false);
		
		openAchievements.onClick.AddListener(OpenAchievements);
		openSettings.onClick.AddListener(OpenOrCloseSettings);
		openAbout.onClick.AddListener(OpenOrCloseAbout);
		openProgress.onClick.AddListener(OpenOrCloseProgress);
		saveAndQuit.onClick.AddListener(SaveAndQuit);

		openClearProgress.onClick.AddListener(OpenOrCloseClearProgress);
		allowPortrait.onValueChanged.AddListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.AddListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.AddListener(SetUnlockAllLevelsTo);
		switchProfile.onClick.AddListener(SwitchProfile);
		music.onValueChanged.AddListener(SetMusicVolumeTo);
		sounds.onValueChanged.AddListener(SetSoundsVolumeTo);

		yesClearProgress.onClick.AddListener(ClearProgress);
		noClearProgress.onClick.AddListener(CloseClearProgress);

		moreGames.onClick.AddListener(OpenMoreGames);
		rateTheGame.onClick.AddListener(OpenRateTheGame);
		credits.onClick.AddListener(ShowCredits);
		
		SetGroupActive(achievementsHeader, 0);
		SetGroupActive(settingsHeader, 0);
		SetGroupActive(aboutHeader, 0);
		SetGroupActive(progressHeader, 0);
		SetGroupActive(saveAndQuitHeader, 0);

		SetGroupInactive(settings, 0);
		SetGroupInactive(progressOptions, 0);
		SetGroupInactive(clearProgress, 0);
		SetGroupInactive(otherProgressOptions, 0);
		SetGroupInactive(about, 0);
		CenterOn(topLevelMenu, 0);
		// Deferred through LayoutConnectionLines to the end of the next frame.
		StartCoroutine(LayoutConnectionLines(GetComponentsInChildren<ConnectionLine>()));
		StartCoroutine(UpdateFullScreenState());
	}
	
	protected virtual void OnDisable()
	{
		openAchievements.onClick.RemoveListener(OpenAchievements);
		openSettings.onClick.RemoveListener(OpenOrCloseSettings);
		openAbout.onClick.RemoveListener(OpenOrCloseAbout);
		openProgress.onClick.RemoveListener(OpenOrCloseProgress);
		saveAndQuit.onClick.RemoveListener(SaveAndQuit);

		openClearProgress.onClick.RemoveListener(OpenOrCloseClearProgress);
		allowPortrait.onValueChanged.RemoveListener(SetAllowPortraitTo);
		cloudSave.onValueChanged.RemoveListener(SetCloudSaveTo);
		toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
		unlockAllLevels.onValueChanged.RemoveListener(SetUnlockAllLevelsTo);
		switchProfile.onClick.RemoveListener(SwitchProfile);
		music.onValueChanged.RemoveListener(SetMusicVolumeTo);
		sounds.onValueChanged.RemoveListener(SetSoundsVolumeTo);

		yesClearProgress.onClick.RemoveListener(ClearProgress);
		noClearProgress.onClick.RemoveListener(CloseClearProgress);

		moreGames.onClick.RemoveListener(OpenMoreGames);
		rateTheGame.onClick.RemoveListener(OpenRateTheGame);
		credits.onClick.RemoveListener(ShowCredits);
	}
	
	/// <summary>
	/// Cancel acts only while the level-select menu accepts input, and then closes one level
	/// through CloseSubmenu.
	/// </summary>
	void Update()
	{
		if (levelSelect.ui.menu.interactable && Input.GetButtonDown("Cancel"))
		{
			CloseSubmenu();
		}
	}
	
	/// <summary>
	/// Waits one frame and then until the end of the following frame before calling Layout, so each
	/// line is placed from the button positions as they are after that frame's UI update.
	/// </summary>
	protected IEnumerator LayoutConnectionLines(ConnectionLine[] lines)
	{
		yield return null;
		yield return new WaitForEndOfFrame();
		
		foreach (var connector in lines)
		{
			connector.Layout();
		}
	}
	
	/// <summary>
	/// Averages anchoredPosition over the active rects, for example active buttons at (100, 0) and
	/// (300, 40) give (200, 20). With none active the result stays zero rather than dividing by
	/// zero.
	/// </summary>
	private Vector2 GetButtonsCenter(RectTransform[] rects)
	{
		Vector2 center = Vector2.zero;
		int activeLength = 0;
		
		foreach (var rect in rects)
		{
			if (rect.gameObject.activeSelf)
			{
				center += rect.anchoredPosition;
				++activeLength;
			}
		}
		
		if (activeLength > 0)
		{
			center /= activeLength;
		}
		
		return center;
	}
	
	/// <summary>
	/// The centre is negated so the container shifts the opposite way, so the example centre (200,
	/// 20) sends the container to (-200, -20). A duration of zero or less snaps there at once.
	/// </summary>
	protected void CenterOn(RectTransform[] buttons, float duration = 1f)
	{
		var center = -GetButtonsCenter(buttons);
		
		if (centerOnTransition != null)
		{
			StopCoroutine(centerOnTransition);
		}
		
		if (duration > 0)
		{
			StartCoroutine(centerOnTransition = CenterOnTransition(center, duration));
		}
		else
		{
			CenterOnImmediately(center);
		}
	}
	
	/// <summary>
	/// Eases with Cubic.InOut over unscaled time, so it still runs when Time.timeScale is zero; the
	/// last frame's t can pass 1, and the assignment after the loop puts the container exactly on
	/// the target.
	/// </summary>
	IEnumerator CenterOnTransition(Vector2 position, float duration)
	{
		var initialAnchoredPosition = container.anchoredPosition;
		var finalAnchoredPosition = position;
		
		var elapsed = 0f;
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			
			var t = elapsed / duration;
			container.anchoredPosition = Vector2.Lerp(initialAnchoredPosition, finalAnchoredPosition, Easing.Cubic.InOut(t));
			
			yield return null;
		}
		
		container.anchoredPosition = finalAnchoredPosition;
		
		centerOnTransition = null;
	}
	
	void CenterOnImmediately(Vector2 position)
	{
		container.anchoredPosition = position;
	}
	
	/// <summary>
	/// Stops and forgets the group's running fade, if there is one.
	/// </summary>
	void StopGroupActiveInactiveTransition(CanvasGroup group)
	{
		if (groupActiveInactiveTransitions.ContainsKey(group))
		{
			var transition = groupActiveInactiveTransitions[group];
			StopCoroutine(transition);
			groupActiveInactiveTransitions.Remove(group);
		}
	}
	
	/// <summary>
	/// interactable changes at once, so the group counts as open before its fade finishes.
	/// </summary>
	protected void SetGroupActive(CanvasGroup group, float duration = 1f)
	{
		StopGroupActiveInactiveTransition(group);
		
		group.interactable = true;
		
		if (duration > 0)
		{
			groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupActiveTransition(group, duration));
		}
		else
		{
			SetGroupActiveImmediately(group);
		}
	}
	
	/// <summary>
	/// Reaches full alpha in the first half of the duration and holds it for the second, so with
	/// duration 1 alpha is 1 from 0.5 s onward. Starting from the current alpha lets an interrupted
	/// fade-out turn around from where it stopped.
	/// </summary>
	IEnumerator SetGroupActiveTransition(CanvasGroup group, float duration)
	{
		var elapsed = 0f;
		
		var originalAlpha = group.alpha;
		var oneMinusOriginalAlpha = 1 - group.alpha;
		
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			
			var t = elapsed / duration;
			
			if (t < 0.5f)
			{
				group.alpha = originalAlpha + oneMinusOriginalAlpha * Easing.Cubic.InOut(t) / 0.5f;
			}
			else
			{
				group.alpha = 1;
			}
			
			yield return null;
		}
	}
	
	void SetGroupActiveImmediately(CanvasGroup group)
	{
		group.alpha = 1;
	}
	
	protected void SetGroupInactive(CanvasGroup group, float duration = 1f)
	{
		StopGroupActiveInactiveTransition(group);

		group.interactable = false;
		
		if (duration > 0)
		{
			groupActiveInactiveTransitions[group] = StartCoroutine(SetGroupInactiveTransition(group, duration));
		}
		else
		{
			SetGroupInactiveImmediately(group);
		}
	}
	
	/// <summary>
	/// Alpha stays at its starting value for the first half and falls toward zero in the second, so
	/// with duration 1 a closing group stays visible until 0.5 s, by which time the opening group
	/// is already fully shown.
	/// </summary>
	IEnumerator SetGroupInactiveTransition(CanvasGroup group, float duration)
	{
		var elapsed = 0f;
		var originalAlpha = group.alpha;
		
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			
			var t = elapsed / duration;
			
			if (t < 0.5f)
			{
				group.alpha = originalAlpha;
			}
			else
			{
				group.alpha = originalAlpha * (1 - (Easing.Cubic.InOut(t) - 0.5f) / 0.5f);
			}
			
			yield return null;
		}
	}
	
	void SetGroupInactiveImmediately(CanvasGroup group)
	{
		group.alpha = 0;
	}
	
	/// <summary>
	/// Opens the Steamworks overlay on its achievements page.
	/// </summary>
	void OpenAchievements()
	{
		Steamworks.SteamFriends.ActivateGameOverlay("Achievements");
	}
	
	/// <summary>
	/// Authentication callback: hides the loading indicator and, on success, sets and saves
	/// ShouldLogIn before showing the platform achievements UI.
	/// </summary>
	void OnAuthenticatedShowAchievements(bool success)
	{
		openAchievementsLoading.SetActive(false);
		
		if (success)
		{
			config.ShouldLogIn = true;
			config.Save();
			
			Social.Active.ShowAchievementsUI();
		}
	}
	
	/// <summary>
	/// Toggles, with settings.interactable as the open flag.
	/// </summary>
	void OpenOrCloseSettings()
	{
		if (settings.interactable)
		{
			CloseSettings();
		}
		else
		{
			OpenSettings();
		}
	}

	/// <summary>
	/// Hides the four other headers but leaves settingsHeader, fades the settings group in and
	/// slides to settingsMenu; CloseSettings reverses each step.
	/// </summary>
	void OpenSettings()
	{
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(aboutHeader);
		SetGroupInactive(progressHeader);
		SetGroupInactive(saveAndQuitHeader);

		SetGroupActive(settings);
		CenterOn(settingsMenu);
	}
	
	void CloseSettings()
	{
		SetGroupActive(achievementsHeader);
		SetGroupActive(aboutHeader);
		SetGroupActive(progressHeader);
		SetGroupActive(saveAndQuitHeader);

		SetGroupInactive(settings);
		CenterOn(topLevelMenu);
	}
	
	void OpenOrCloseProgress()
	{
		if (progressOptions.interactable)
		{
			CloseProgress();
		}
		else
		{
			OpenProgress();
		}
	}

	/// <summary>
	/// Opens two groups; otherProgressOptions is hidden again while the clear-progress confirmation
	/// is open.
	/// </summary>
	void OpenProgress()
	{
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(aboutHeader);
		SetGroupInactive(settingsHeader);
		SetGroupInactive(saveAndQuitHeader);

		SetGroupActive(progressOptions);
		SetGroupActive(otherProgressOptions);
		CenterOn(progressMenu);
	}
	
	void CloseProgress()
	{
		SetGroupActive(achievementsHeader);
		SetGroupActive(aboutHeader);
		SetGroupActive(settingsHeader);
		SetGroupActive(saveAndQuitHeader);

		SetGroupInactive(progressOptions);
		SetGroupInactive(otherProgressOptions);
		CenterOn(topLevelMenu);
	}
	
	void OpenOrCloseAbout()
	{
		if (about.interactable)
		{
			CloseAbout();
		}
		else
		{
			OpenAbout();
		}
	}
	
	void OpenAbout()
	{
		SetGroupInactive(achievementsHeader);
		SetGroupInactive(progressHeader);
		SetGroupInactive(settingsHeader);
		SetGroupInactive(saveAndQuitHeader);

		SetGroupActive(about);
		CenterOn(aboutMenu);
	}
	
	void CloseAbout()
	{
		SetGroupActive(achievementsHeader);
		SetGroupActive(progressHeader);
		SetGroupActive(settingsHeader);
		SetGroupActive(saveAndQuitHeader);

		SetGroupInactive(about);
		CenterOn(topLevelMenu);
	}
	
	void OpenOrCloseClearProgress()
	{
		if (clearProgress.interactable)
		{
			CloseClearProgress();
		}
		else
		{
			OpenClearProgress();
		}
	}
	
	/// <summary>
	/// Nested in the progress submenu: it hides progressHeader and the other progress options but
	/// leaves progressOptions interactable, which is why CloseSubmenu tests clearProgress first.
	/// Closing returns to progressMenu, not the top level.
	/// </summary>
	void OpenClearProgress()
	{
		SetGroupInactive(progressHeader);
		SetGroupInactive(otherProgressOptions);
		
		SetGroupActive(clearProgress);
		CenterOn(clearProgressMenu);
	}
	
	void CloseClearProgress()
	{
		SetGroupActive(progressHeader);
		SetGroupActive(otherProgressOptions);
		
		SetGroupInactive(clearProgress);
		CenterOn(progressMenu);
	}
	
	void SaveAndQuit()
	{
		Application.Quit();
	}
	
	/// <summary>
	/// Saves at once, unlike the volume sliders.
	/// </summary>
	void SetAllowPortraitTo(bool enabled)
	{
		config.AllowPortrait = enabled;
		config.Save();
	}
	
	/// <summary>
	/// Saves the choice first; if it was turned on and the user isn't signed in, the checkbox is
	/// swapped for a loading indicator while authentication runs. Turning it off doesn't sign out.
	/// </summary>
	void SetCloudSaveTo(bool enabled)
	{
		config.CloudSave = enabled;
		config.Save();
		
		if (enabled && !Social.localUser.authenticated)
		{
			cloudSaveBox.SetActive(false);
			cloudSaveLoading.SetActive(true);
			
			Social.localUser.Authenticate(OnAuthenticatedCloudSave);
		}
	}
	
	/// <summary>
	/// Restores the checkbox whatever the result; only success records ShouldLogIn, and a failed
	/// sign-in leaves CloudSave true in config.
	/// </summary>
	void OnAuthenticatedCloudSave(bool success)
	{
		cloudSaveBox.SetActive(true);
		cloudSaveLoading.SetActive(false);
		
		if (success)
		{
			config.ShouldLogIn = true;
			config.Save();
		}
	}
	
	/// <summary>
	/// Polls Screen.fullScreen every frame while the component is enabled, so a change made outside
	/// the toggle still updates it; the listener is detached for the write so syncing doesn't call
	/// SetFullScreenTo.
	/// </summary>
	IEnumerator UpdateFullScreenState()
	{
		var previousFullScreen = Screen.fullScreen;
		
		while (enabled)
		{
			if (Screen.fullScreen != previousFullScreen)
			{
				toggleFullScreen.onValueChanged.RemoveListener(SetFullScreenTo);
				toggleFullScreen.isOn = Screen.fullScreen;
				toggleFullScreen.onValueChanged.AddListener(SetFullScreenTo);

				previousFullScreen = Screen.fullScreen;
			}
			
			yield return null;
		}
	}
	
	/// <summary>
	/// Entering full screen first saves the current window size, then switches to the monitor's
	/// current resolution. Leaving restores the saved size, or, when no positive size was saved,
	/// just clears Screen.fullScreen and keeps the current size.
	/// </summary>
	void SetFullScreenTo(bool fullScreen)
	{
		if (fullScreen)
		{
			config.WindowWidth = Screen.width;
			config.WindowHeight = Screen.height;
			config.Save();
			
			var resolution = Screen.currentResolution;
			Screen.SetResolution(resolution.width, Screen.currentResolution.height, true);
		}
		else
		{
			if (config.WindowWidth <= 0 || config.WindowHeight <= 0)
			{
				Screen.fullScreen = false;
			}
			else
			{
				Screen.SetResolution(config.WindowWidth, config.WindowHeight, false);
			}
		}
	}
	
	/// <summary>
	/// Saves progress and then closes the menu through levelSelect.
	/// </summary>
	protected void SetUnlockAllLevelsTo(bool unlocked)
	{
		progress.UnlockAllLevels = unlocked;
		progress.Save();
		levelSelect.CloseMenu();
	}
	
	void SetMusicVolumeTo(float value)
	{
		config.MusicVolume = value;
		
		SaveConfig();
	}
	
	void SetSoundsVolumeTo(float value)
	{
		config.SoundsVolume = value;
		
		SaveConfig();
	}
	
	/// <summary>
	/// Debounces slider drags: each call stops the pending save and starts a new 0.5 s wait, so
	/// changes at 0, 0.2 and 0.4 s lead to one save at about 0.9 s.
	/// </summary>
	void SaveConfig()
	{
		if (saveConfig != null)
		{
			StopCoroutine(saveConfig);
		}
		
		StartCoroutine(saveConfig = SaveConfigTransition());
	}
	
	IEnumerator SaveConfigTransition()
	{
		yield return new WaitForSeconds(0.5f);
		
		config.Save();
		
		saveConfig = null;
	}
	
	/// <summary>
	/// Runs straight from the confirmation's yes button; menu and buttons stop taking input at once
	/// so nothing else can be clicked during the fade.
	/// </summary>
	protected void ClearProgress()
	{
		menu.interactable = false;
		buttons.interactable = false;
		
		StartCoroutine(ClearProgressTransition());
	}
	
	/// <summary>
	/// Fades the menu out over 0.5 unscaled seconds with Cubic.Out; progress is cleared only after
	/// the fade, then the title screen is shown.
	/// </summary>
	IEnumerator ClearProgressTransition()
	{
		float elapsed = 0;
		const float duration = 0.5f;
		
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / duration;
			
			menu.alpha = 1 - Easing.Cubic.Out(t);
			
			yield return null;
		}
		
		menu.alpha = 0;
		
		progress.Clear();
		
		controller.ShowTitleScreen();
	}
	
	/// <summary>
	/// Same fade as ClearProgress but keeps progress; the static TitleScreen.forceMultipleSlots
	/// flag is set before the title screen is shown.
	/// </summary>
	void SwitchProfile()
	{
		menu.interactable = false;
		buttons.interactable = false;
		
		TitleScreen.forceMultipleSlots = true;
		
		StartCoroutine(SwitchProfileTransition());
	}
	
	IEnumerator SwitchProfileTransition()
	{
		float elapsed = 0;
		const float duration = 0.5f;
		
		while (elapsed < duration)
		{
			elapsed += Time.unscaledDeltaTime;
			var t = elapsed / duration;
			
			menu.alpha = 1 - Easing.Cubic.Out(t);
			
			yield return null;
		}
		
		menu.alpha = 0;
		
		controller.ShowTitleScreen();
	}
	
	/// <summary>
	/// The platform query value is "android", "ios" or, on every other platform, "pc".
	/// </summary>
	void OpenMoreGames()
	{
		var platform = "pc";
		
		if (Application.platform == RuntimePlatform.Android)
		{
			platform = "android";
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			platform = "ios";
		}
		
		Application.OpenURL(
			string.Format("http://www.games-publisher.example/games/more/?platform={0}&from=cosmic", platform)
		);
	}
	
	/// <summary>
	/// Opens the store review page with the configured id on Android or iOS; other platforms do
	/// nothing, and Awake hides the button there.
	/// </summary>
	void OpenRateTheGame()
	{
		if (Application.platform == RuntimePlatform.Android)
		{
			Application.OpenURL(
				string.Format("market://details?id={0}", googlePlayId)
			);
		}
		else if (Application.platform == RuntimePlatform.IPhonePlayer)
		{
			Application.OpenURL(
				string.Format("itms-apps://itunes.apple.com/app/viewContentsUserReviews?id={0}", iTunesId)
			);
		}
	}
	
	void ShowCredits()
	{
		controller.ShowCredits();
	}

	public void OnPointerDown(PointerEventData eventData)
	{

	}

	public void OnPointerUp(PointerEventData eventData)
	{

	}

	/// <summary>
	/// A click that reaches the menu background closes one level, unless
	/// HandleSelectableOuterHitbox reports HasStolenFocus.
	/// </summary>
	public void OnPointerClick(PointerEventData eventData)
	{
		if (handleSelectableOuterHitbox.HasStolenFocus)
		{
			return;
		}

		CloseSubmenu();
	}
	
	/// <summary>
	/// Closes the deepest open level: clear progress sits inside progress, so it is tested before
	/// progressOptions, and with no submenu open the whole menu closes through levelSelect.
	/// </summary>
	protected virtual void CloseSubmenu()
	{
		if (clearProgress.interactable)
		{
			CloseClearProgress();
		}
		else if (progressOptions.interactable)
		{
			CloseProgress();
		}
		else if (settings.interactable)
		{
			CloseSettings();
		}
		else if (about.interactable)
		{
			CloseAbout();
		}
		else
		{
			levelSelect.CloseMenu();
		}
	}
}
