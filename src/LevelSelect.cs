/*
 * Builds and runs the level-select map. Once saved progress has loaded, it works out whether each
 * level icon is completed, unlocked or locked from the recorded completions and the connection
 * graph. It hides packs that have nothing reachable, sets the zoom limits of the scroll view and
 * plays staggered reveal animations for the level just completed. Every animation is a coroutine
 * that first waits while the controller reports a transition. OnProgressChange repeats the state
 * pass without animation, and Update keeps the zoom limits matched to the viewport every frame.
 * Opening a level or the menu goes through SetInteractable to lock input.
 */
using System.Collections.Generic;
using DG.Tweening;

public class LevelSelect : UnityEngine.MonoBehaviour
{
	private const float completeAnimationDelay = 0f;
	private const float completeAnimationDuration = 0.75f;
	private const float lineAnimationDelay = 0.24975f;
	private const float lineAnimationDuration = 0.5f;
	/// <summary>
	/// The unlock timeline chains these constants: each delay equals the previous delay plus that
	/// step's duration. For example, 0.24975 + 0.5 gives 0.74975 for the lock badge, then + 0.3
	/// gives 1.04975 for the labels, then + 0.3 gives 1.34975 for the pulse.
	/// </summary>
	private const float unlockAnimationDelay = 0.74975f;
	private const float unlockAnimationDuration = 0.3f;
	private const float showUnlockedLabelAnimationDelay = 1.0497501f;
	private const float showUnlockedLabelAnimationDuration = 0.3f;
	private const float pulseAnimationDelay = 1.34975f;
	private const float fadeInDuration = 2f;
	private const float fadeInDelayIncrement = 0.1f;
	private const float bonusFadeInDuration = 1f;
	private const float monolithAnimationDuration = 1f;
	public Sounds sounds;
	public LevelDatabase levels;
	public LevelIcon levelIcon;
	public LevelConnectionLine levelConnectionLine;
	public PackName packName;
	public UnityEngine.RectTransform container;
	public UnityEngine.CanvasGroup group;
	public ScrollRectWithZoom scrollRect;
	public UnityEngine.UI.Button clearProgressButton;
	public LevelSelectButtons ui;
	public UnityEngine.Vector2 centerOnPackPadding;
	/// <summary>
	/// Set true while a new pack is fading in, and cleared once the whole reveal's delay has
	/// passed.
	/// </summary>
	public bool showingPackUnlockAnimation;
	private UnityEngine.AudioSource audio;
	private AutoSizeRectTransform autoSize;
	private FatController controller;
	private Progress progress;
	private LevelIcon[] icons;
	private LevelConnectionLine[] lines;
	private PackName[] packs;
	/// <summary>
	/// Height of the shortest visible pack's icon bounds, in container-local units. It stays at
	/// PositiveInfinity when no icon is visible, and UpdateMaximumScale then leaves the maximum
	/// unchanged.
	/// </summary>
	private float minimumPackHeight;
	/// <summary>
	/// GetComponentsInChildren without includeInactive only returns components on objects active at
	/// Awake, so icons hidden before then never enter these caches.
	/// </summary>
	private void Awake()
	{
		icons = GetComponentsInChildren<LevelIcon>();
		lines = GetComponentsInChildren<LevelConnectionLine>();
		packs = GetComponentsInChildren<PackName>();
		audio = GetComponent<UnityEngine.AudioSource>();
	}
	private void Start()
	{
		controller = UnityEngine.Object.FindObjectOfType<FatController>();
		progress = UnityEngine.Object.FindObjectOfType<Progress>();
		autoSize = container.GetComponent<AutoSizeRectTransform>();
		// The listener is added here because OnEnable runs before Start, while progress is still
		// null, and so skips it on the first enable.
		progress.onChange.AddListener(OnProgressChange);
		clearProgressButton.gameObject.SetActive(false);
		showingPackUnlockAnimation = false;
		if (progress.Loaded)
		{
			this.Setup();
			return;
		}
		// Setup needs the loaded progress data, so it is deferred until Loaded turns true.
		StartCoroutine(SetupWhenReady());
	}
	private System.Collections.IEnumerator SetupWhenReady()
	{
		while (!progress.Loaded)
		{
			yield return null;
		}
		this.Setup();
	}
	private void Setup()
	{
		// The just-completed values are copied into locals before ShowedCompletedLevel runs, so
		// the animations below use the values as they were on entry.
		int lastPlayed = progress.LastPlayed;
		int lastCompletedLevel = progress.JustCompleted;
		DoorExitType lastCompletedLevelType = progress.JustCompletedType;
		bool lastCompletedLevelSecret = progress.JustCompletedSecret;
		bool newPackUnlocked = false;
		progress.ShowedCompletedLevel();
		// Indexed by pack number. A pack is displayed when at least one of its icons is completed
		// or unlocked.
		bool[] displayedPackSet = new bool[levels.Packs.Count];
		LevelMetadata levelMetadata;
		foreach (LevelIcon levelIcon in icons)
		{
			if (progress.IsCompleted(levelIcon.index) || progress.IsSecondaryCompleted(levelIcon.index))
			{
				levelIcon.state = LevelIconState.Completed;
			}
			else
			{
				levelIcon.state = (IsUnlocked(levelIcon) ? LevelIconState.Unlocked : LevelIconState.Locked);
			}
			if (levelIcon.state != LevelIconState.Locked)
			{
				levelMetadata = levels.Metadata[levelIcon.index];
				displayedPackSet[levelMetadata.pack] = true;
			}
			// The chained assignment enables both the button and the animator only for icons that
			// are not locked.
			levelIcon.animator.enabled = (levelIcon.button.enabled = levelIcon.state != LevelIconState.Locked);
			levelIcon.SyncState();
		}
		// Icons in packs with no reachable level are hidden here. Unlike OnProgressChange, this
		// pass never reactivates an icon.
		foreach (LevelIcon icon in icons)
		{
			LevelMetadata iconMetadata = levels.Metadata[icon.index];
			if (!displayedPackSet[iconMetadata.pack])
			{
				icon.gameObject.SetActive(false);
			}
		}
		foreach (PackName packName in packs)
		{
			packName.gameObject.SetActive(displayedPackSet[packName.index]);
		}
		foreach (LevelConnectionLine levelConnectionLine in lines)
		{
			// Unlocked levels reached directly from the first level start pulsing.
			if (levelConnectionLine.from.index == levels.First && levelConnectionLine.to.state == LevelIconState.Unlocked)
			{
				levelConnectionLine.to.animator.SetBool("Pulse", true);
			}
		}
		autoSize.AutoSizeContainer();
		// Union of each visible icon's rect in container-local space, per pack. For example,
		// localPosition (100,50), rect (-32,-32)..(32,32) and scale 0.5 give the corners (84,34)
		// and (116,66).
		Dictionary<int, UnityEngine.Rect> packBounds = new Dictionary<int, UnityEngine.Rect>();
		foreach (LevelIcon visibleIcon in icons)
		{
			if (visibleIcon.gameObject.activeSelf)
			{
				levelMetadata = levels.Metadata[visibleIcon.index];
				UnityEngine.RectTransform rectTransform = (UnityEngine.RectTransform)visibleIcon.transform;
				UnityEngine.Rect rect = rectTransform.rect;
				UnityEngine.Vector2 localPosition = rectTransform.localPosition;
				UnityEngine.Vector2 localScale = rectTransform.localScale;
				UnityEngine.Vector2 iconMin = localPosition + UnityEngine.Vector2.Scale(rect.min, localScale);
				UnityEngine.Vector2 iconMax = localPosition + UnityEngine.Vector2.Scale(rect.max, localScale);
				if (packBounds.ContainsKey(levelMetadata.pack))
				{
					UnityEngine.Rect bounds = packBounds[levelMetadata.pack];
					bounds.min = UnityEngine.Vector2.Min(bounds.min, iconMin);
					bounds.max = UnityEngine.Vector2.Max(bounds.max, iconMax);
					packBounds[levelMetadata.pack] = bounds;
				}
				else
				{
					packBounds[levelMetadata.pack] = new UnityEngine.Rect(iconMin, iconMax - iconMin);
				}
			}
		}
		minimumPackHeight = float.PositiveInfinity;
		foreach (UnityEngine.Rect bounds in packBounds.Values)
		{
			if (bounds.height < minimumPackHeight)
			{
				minimumPackHeight = bounds.height;
			}
		}
		// The maximum is computed first because the minimum below is clamped to it.
		UpdateMaximumScale();
		// The smallest zoom fits the whole content in the viewport. For example, a 1920x1080
		// viewport over 3840x1440 content gives min(0.5, 0.75, maximum) = 0.5.
		scrollRect.minimumScale = UnityEngine.Mathf.Min(scrollRect.viewport.rect.size.x / scrollRect.content.rect.size.x, scrollRect.viewport.rect.size.y / scrollRect.content.rect.size.y, scrollRect.maximumScale);
		// A saved scale of 0 means none was stored. The default then fits 1200 units into the
		// viewport's shorter side: 1080/1200 = 0.9, before clamping.
		if (progress.LevelSelectScale == 0f)
		{
			scrollRect.scale = UnityEngine.Mathf.Clamp(UnityEngine.Mathf.Min(scrollRect.viewport.rect.size.x, scrollRect.viewport.rect.size.y) / 1200f, scrollRect.minimumScale, scrollRect.maximumScale);
		}
		else
		{
			scrollRect.scale = UnityEngine.Mathf.Clamp(progress.LevelSelectScale, scrollRect.minimumScale, scrollRect.maximumScale);
		}
		scrollRect.SyncScale();
		foreach (LevelIcon icon in icons)
		{
			if (icon.index == lastPlayed)
			{
				// Positions the container from the offset between its own origin and the
				// last-played icon, both taken in scroll-rect space, to bring that icon into view.
				// The clamps that follow keep the scroll inside its normalized 0..1 range.
				container.anchoredPosition = (UnityEngine.Vector2)scrollRect.transform.InverseTransformPoint(container.position) - (UnityEngine.Vector2)scrollRect.transform.InverseTransformPoint(icon.transform.position);
				scrollRect.horizontalNormalizedPosition = UnityEngine.Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
				scrollRect.verticalNormalizedPosition = UnityEngine.Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
			}
			if (icon.index != lastCompletedLevel)
			{
				continue;
			}
			// The completed badge and its text bounce in from zero scale.
			StartCoroutine(Scale(icon.completed.transform, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, completeAnimationDuration, completeAnimationDelay, DG.Tweening.Ease.OutBounce));
			StartCoroutine(Scale(icon.completedText.transform, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, completeAnimationDuration, completeAnimationDelay, DG.Tweening.Ease.OutBounce));
			// World-space box around the completed icon and the active targets of its outgoing
			// lines, so that newly reachable levels can be framed too.
			UnityEngine.Vector3 boundsMin = icon.transform.position;
			UnityEngine.Vector3 boundsMax = icon.transform.position;
			foreach (LevelConnectionLine line in lines)
			{
				if (line.from == icon && line.to.gameObject.activeSelf)
				{
					boundsMin = UnityEngine.Vector3.Min(boundsMin, line.to.transform.position);
					boundsMax = UnityEngine.Vector3.Max(boundsMax, line.to.transform.position);
				}
			}
			UnityEngine.Vector3 size = boundsMax - boundsMin;
			UnityEngine.Vector3 center = (boundsMax + boundsMin) / 2f;
			// Compares the box to half the screen in each axis. For example, a width of 1500 on a
			// 1920-wide screen gives 1500/960 = 1.5625; when that is the larger ratio, the scale
			// is divided by it.
			float widthRatio = size.x / (UnityEngine.Screen.width * 0.5f);
			float heightRatio = size.y / (UnityEngine.Screen.height * 0.5f);
			float zoomOut = UnityEngine.Mathf.Max(widthRatio, heightRatio);
			container.anchoredPosition = (UnityEngine.Vector2)scrollRect.transform.InverseTransformPoint(container.position) - (UnityEngine.Vector2)scrollRect.transform.InverseTransformPoint(center);
			if (zoomOut > 1f)
			{
				// Converts the position to unscaled units, removes it, then reapplies it at the
				// new scale, so the position follows the zoom. For example, (-400,200) at scale 1
				// zoomed to 0.64 becomes (-256,128).
				UnityEngine.Vector2 offset = container.anchoredPosition / scrollRect.scale;
				container.anchoredPosition -= offset * scrollRect.scale;
				scrollRect.scale = UnityEngine.Mathf.Clamp(scrollRect.scale / zoomOut, scrollRect.minimumScale, scrollRect.maximumScale);
				scrollRect.SyncScale();
				container.anchoredPosition += offset * scrollRect.scale;
			}
			scrollRect.horizontalNormalizedPosition = UnityEngine.Mathf.Clamp01(scrollRect.horizontalNormalizedPosition);
			scrollRect.verticalNormalizedPosition = UnityEngine.Mathf.Clamp01(scrollRect.verticalNormalizedPosition);
		}
		foreach (LevelConnectionLine line in lines)
		{
			line.SetColor();
			LevelMetadata fromMetadata = levels.Metadata[line.from.index];
			LevelMetadata toMetadata = levels.Metadata[line.to.index];
			// Only lines that cross packs get faded ends. The left end fades when the source pack
			// is hidden. The right end fades when the target pack is a bonus pack or is hidden.
			if (fromMetadata.pack != toMetadata.pack)
			{
				LevelPack toPack = levels.Packs[toMetadata.pack];
				line.FadeLeft = !displayedPackSet[fromMetadata.pack];
				line.FadeRight = ((toPack.bonus && fromMetadata.pack != toMetadata.pack) || !displayedPackSet[toMetadata.pack]);
			}
			if (!line.from.gameObject.activeSelf)
			{
				line.gameObject.SetActive(false);
			}
			// A line is drawn dashed until its source has the kind of completion that the target's
			// gate checks.
			if (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary)
			{
				line.Dashed = !progress.IsSecondaryCompleted(line.from.index);
			}
			else
			{
				line.Dashed = !progress.IsCompleted(line.from.index);
			}
			// The steps below only animate lines leaving the level just completed.
			if (line.from.index != lastCompletedLevel)
			{
				continue;
			}
			// When every level is already unlocked, there is nothing new to reveal, so no unlock
			// animation plays.
			bool alreadyUnlocked = progress.UnlockAllLevels;
			// == and != share precedence and group left to right, so this reads (exit was
			// Secondary) != (target gate is Secondary). A primary exit skips Secondary-gated
			// targets, and a secondary exit animates only those targets.
			if (lastCompletedLevelType == DoorExitType.Secondary != (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary))
			{
				continue;
			}
			// For an Or gate, if another completed source already leads to the same target, the
			// target was reachable before this completion.
			if (line.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Or)
			{
				foreach (LevelConnectionLine otherLine in lines)
				{
					if (otherLine != line && otherLine.from.state == LevelIconState.Completed && otherLine.to == line.to)
					{
						alreadyUnlocked = true;
						break;
					}
				}
			}
			// Also skips targets that are still locked, such as an And gate whose other sources
			// remain incomplete.
			if (alreadyUnlocked || !IsUnlocked(line.to))
			{
				continue;
			}
			// The line grows from zero along its x axis before the target unlocks.
			StartCoroutine(Scale(line.transform, new UnityEngine.Vector3(0f, 1f, 1f), UnityEngine.Vector3.one, lineAnimationDuration, lineAnimationDelay, DG.Tweening.Ease.InCubic));
			if (toMetadata.pack == fromMetadata.pack)
			{
				// Only the visible state is rewound to Locked so the lock badge can shrink away.
				// The button and animator stay enabled from the first pass, and OnProgressChange
				// later resets the state.
				line.to.state = LevelIconState.Locked;
				line.to.SyncState();
				StartCoroutine(Scale(line.to.locked.transform, UnityEngine.Vector3.one, UnityEngine.Vector3.zero, unlockAnimationDuration, unlockAnimationDelay, DG.Tweening.Ease.InCubic));
				if (line.from.index == levels.First)
				{
					// Restarts the pulse set in the first pass so that it begins after the unlock
					// labels have appeared.
					StartCoroutine(Pulse(line.to.animator, pulseAnimationDelay));
				}
				StartCoroutine(Scale(line.to.unlockedText.transform, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, showUnlockedLabelAnimationDuration, showUnlockedLabelAnimationDelay, DG.Tweening.Ease.OutCubic));
				StartCoroutine(Scale(line.to.unlockedBackground.transform, UnityEngine.Vector3.zero, UnityEngine.Vector3.one, showUnlockedLabelAnimationDuration, showUnlockedLabelAnimationDelay, DG.Tweening.Ease.OutCubic));
				continue;
			}
			// A target in another pack reveals that whole pack as a breadth-first flood over its
			// same-pack lines. Each ring fades in later than the one before.
			newPackUnlocked = true;
			float delay = unlockAnimationDelay;
			float startDelay = delay;
			List<LevelIcon> frontier = new List<LevelIcon>();
			frontier.Add(line.to);
			// Hidden now and reactivated by FadeIn after its delay. Its inactive state also stops
			// the flood from queuing it again.
			line.to.gameObject.SetActive(false);
			StartCoroutine(FadeIn(line.to.transform, fadeInDuration, delay));
			delay += fadeInDelayIncrement;
			// Capped at 100 rings. Each ring adds 0.2 s, and the loop stops early when a ring adds
			// no new icon.
			for (int j = 0; j < 100; j++)
			{
				bool expanded = false;
				List<LevelIcon> nextFrontier = new List<LevelIcon>();
				foreach (LevelIcon frontierIcon in frontier)
				{
					foreach (LevelConnectionLine nextLine in lines)
					{
						if (!(nextLine.from == frontierIcon || nextLine.to == frontierIcon))
						{
							continue;
						}
						// Lines already hidden for fading are skipped, so each line is scheduled
						// only once.
						if (!nextLine.gameObject.activeSelf)
						{
							continue;
						}
						LevelMetadata nextFromMetadata = levels.Metadata[nextLine.from.index];
						LevelMetadata nextToMetadata = levels.Metadata[nextLine.to.index];
						bool samePack = nextFromMetadata.pack == nextToMetadata.pack;
						// Cross-pack lines coming into this icon are skipped so that the flood
						// does not spread backwards. Outgoing cross-pack lines fade in but do not
						// expand.
						if (!samePack && frontierIcon == nextLine.to)
						{
							continue;
						}
						nextLine.gameObject.SetActive(false);
						StartCoroutine(FadeIn(nextLine.transform, fadeInDuration, delay));
						if (!samePack)
						{
							continue;
						}
						LevelIcon neighbour = ((nextLine.from != frontierIcon) ? nextLine.from : nextLine.to);
						// An inactive neighbour has already been queued, so it is not added again.
						// A neighbour fades in one increment after the line that reaches it.
						if (!neighbour.gameObject.activeSelf)
						{
							continue;
						}
						expanded = true;
						nextFrontier.Add(neighbour);
						neighbour.gameObject.SetActive(false);
						StartCoroutine(FadeIn(neighbour.transform, fadeInDuration, delay + fadeInDelayIncrement));
					}
				}
				frontier = nextFrontier;
				delay += 0.2f;
				if (!expanded)
				{
					break;
				}
			}
			// Total spread time of the reveal. For example, three loop passes with the last adding
			// nothing give 0.74975 + 0.1 + 3 × 0.2 = 1.44975, so the duration is 0.7 s.
			float fadeDuration = delay - startDelay;
			foreach (PackName packLabel in packs)
			{
				if (packLabel.index == toMetadata.pack)
				{
					packLabel.gameObject.SetActive(false);
					// The pack label fades in over the same span as the flood.
					StartCoroutine(FadeIn(packLabel.transform, fadeDuration, startDelay));
				}
			}
			showingPackUnlockAnimation = true;
			StartCoroutine(ClearShowingPackUnlockAnimation(fadeDuration + startDelay));
		}
		UpdateStarColours();
		if (newPackUnlocked)
		{
			StartCoroutine(PlayUnlockedNewPackSound());
		}
	}
	/// <summary>
	/// Applies the start scale at once, so the element holds that size during any transition. The
	/// DOTween delay only begins counting once the transition ends.
	/// </summary>
	private System.Collections.IEnumerator Scale(UnityEngine.Transform transform, UnityEngine.Vector3 startValue, UnityEngine.Vector3 endValue, float duration, float delay, DG.Tweening.Ease ease)
	{
		transform.localScale = startValue;
		while (controller.Transitioning)
		{
			yield return null;
		}
		transform.gameObject.SetActive(true);
		transform.DOScale(endValue, duration).SetEase(ease).SetDelay(delay);
	}
	/// <summary>
	/// Waits for any transition, then for the delay, before activating the object. Each child
	/// Graphic's renderer alpha is snapped to 0 and then cross-faded to 1; Graphic.color itself is
	/// not changed.
	/// </summary>
	private System.Collections.IEnumerator FadeIn(UnityEngine.Transform transform, float duration, float delay)
	{
		while (controller.Transitioning)
		{
			yield return null;
		}
		yield return new UnityEngine.WaitForSeconds(delay);
		transform.gameObject.SetActive(true);
		UnityEngine.UI.Graphic[] graphics = transform.GetComponentsInChildren<UnityEngine.UI.Graphic>();
		foreach (UnityEngine.UI.Graphic graphic in graphics)
		{
			graphic.CrossFadeAlpha(0f, 0f, ignoreTimeScale: false);
			graphic.CrossFadeAlpha(1f, duration, ignoreTimeScale: false);
		}
	}
	/// <summary>
	/// Unlike FadeIn, this changes Graphic.color: alpha is forced to 1 and then tweened to 0 with
	/// an OutCubic ease.
	/// </summary>
	private System.Collections.IEnumerator FadeOut(UnityEngine.Transform transform, float duration, float delay)
	{
		while (controller.Transitioning)
		{
			yield return null;
		}
		yield return new UnityEngine.WaitForSeconds(delay);
		transform.gameObject.SetActive(true);
		UnityEngine.UI.Graphic[] graphics = transform.GetComponentsInChildren<UnityEngine.UI.Graphic>();
		foreach (UnityEngine.UI.Graphic graphic in graphics)
		{
			UnityEngine.Color startColor = graphic.color;
			UnityEngine.Color endColor = graphic.color;
			endColor.a = 0f;
			startColor.a = 1f;
			graphic.color = startColor;
			graphic.DOColor(endColor, duration).SetEase(DG.Tweening.Ease.OutCubic);
		}
	}
	private System.Collections.IEnumerator ClearShowingPackUnlockAnimation(float delay)
	{
		while (controller.Transitioning)
		{
			yield return null;
		}
		yield return new UnityEngine.WaitForSeconds(delay);
		showingPackUnlockAnimation = false;
	}
	private System.Collections.IEnumerator PlayUnlockedNewPackSound()
	{
		while (controller.Transitioning)
		{
			yield return null;
		}
		sounds.Play(sounds.levelselect_unlocked_new_pack, audio);
	}
	/// <summary>
	/// Turns the pulse off at once, then back on after the transition and the delay.
	/// </summary>
	private System.Collections.IEnumerator Pulse(UnityEngine.Animator animator, float delay)
	{
		animator.SetBool("Pulse", false);
		while (controller.Transitioning)
		{
			yield return null;
		}
		yield return new UnityEngine.WaitForSeconds(delay);
		animator.SetBool("Pulse", true);
	}
	/// <summary>
	/// Paired with OnDisable. The icons cache from Awake is already filled when this runs, and
	/// progress may still be null on the first enable.
	/// </summary>
	private void OnEnable()
	{
		clearProgressButton.onClick.AddListener(ClearProgress);
		ui.openMenu.onClick.AddListener(OpenMenu);
		ui.closeMenu.onClick.AddListener(CloseMenu);
		if (progress)
		{
			progress.onChange.AddListener(OnProgressChange);
		}
		scrollRect.onEndZoom.AddListener(OnScrollRectEndZoom);
		foreach (LevelIcon levelIcon in icons)
		{
			levelIcon.onPointerUp.AddListener(OnIconPointerUp);
		}
	}
	private void OnDisable()
	{
		clearProgressButton.onClick.RemoveListener(ClearProgress);
		ui.openMenu.onClick.RemoveListener(OpenMenu);
		ui.closeMenu.onClick.RemoveListener(CloseMenu);
		if (progress)
		{
			progress.onChange.RemoveListener(OnProgressChange);
		}
		scrollRect.onEndZoom.RemoveListener(OnScrollRectEndZoom);
		foreach (LevelIcon levelIcon in icons)
		{
			levelIcon.onPointerUp.RemoveListener(OnIconPointerUp);
		}
	}
	/// <summary>
	/// Saves only when the new zoom differs from the stored scale beyond float tolerance, so ending
	/// a zoom at the same scale writes nothing.
	/// </summary>
	private void OnScrollRectEndZoom(float scale)
	{
		if (!UnityEngine.Mathf.Approximately(progress.LevelSelectScale, scale))
		{
			progress.LevelSelectScale = scale;
			progress.Save();
		}
	}
	/// <summary>
	/// Fits the active icons of one pack, padded, into the viewport. For example, bounds
	/// (0,0)..(800,400) with padding (100,100) span 1000x600. In a 1920x1080 viewport that gives
	/// scale min(1.92, 1.8) = 1.8 and a target of 1.8 × -(400,200) = (-720,-360). Does nothing when
	/// the pack has no active icon. The scale is not clamped to the scroll rect's limits here.
	/// </summary>
	public void CenterOnPack(int pack)
	{
		UnityEngine.Vector2 boundsMin = default(UnityEngine.Vector2);
		UnityEngine.Vector2 boundsMax = default(UnityEngine.Vector2);
		bool first = true;
		LevelMetadata levelMetadata;
		foreach (LevelIcon levelIcon in icons)
		{
			// The range check guards the Metadata lookup against icons whose index is outside the
			// database.
			if (levelIcon.index < 0 || levelIcon.index >= levels.Metadata.Count || !levelIcon.isActiveAndEnabled)
			{
				continue;
			}
			levelMetadata = levels.Metadata[levelIcon.index];
			if (levelMetadata.pack == pack)
			{
				UnityEngine.RectTransform rectTransform = levelIcon.GetComponent<UnityEngine.RectTransform>();
				UnityEngine.Rect rect = rectTransform.rect;
				UnityEngine.Vector2 localPosition = rectTransform.localPosition;
				UnityEngine.Vector2 localScale = rectTransform.localScale;
				UnityEngine.Vector2 iconMin = localPosition + UnityEngine.Vector2.Scale(rect.min, localScale);
				UnityEngine.Vector2 iconMax = localPosition + UnityEngine.Vector2.Scale(rect.max, localScale);
				if (first)
				{
					first = false;
					boundsMin = iconMin;
					boundsMax = iconMax;
				}
				else
				{
					boundsMin = UnityEngine.Vector2.Min(boundsMin, iconMin);
					boundsMax = UnityEngine.Vector2.Max(boundsMax, iconMax);
				}
			}
		}
		if (first)
		{
			return;
		}
		boundsMin -= centerOnPackPadding;
		boundsMax += centerOnPackPadding;
		UnityEngine.Vector2 size = boundsMax - boundsMin;
		UnityEngine.Rect viewportRect = scrollRect.viewport.rect;
		float scale = UnityEngine.Mathf.Min(viewportRect.width / size.x, scrollRect.viewport.rect.height / size.y);
		scrollRect.ZoomTo(scale * -(boundsMax + boundsMin) / 2f, scale, 1f);
	}
	private void Update()
	{
		// Cancel is handled only while the map buttons are interactable. It quits on Android and
		// opens the menu on other platforms.
		if (ui.buttons.interactable && UnityEngine.Input.GetButtonDown("Cancel"))
		{
			if (UnityEngine.Application.platform == UnityEngine.RuntimePlatform.Android)
			{
				UnityEngine.Application.Quit();
			}
			else
			{
				OpenMenu();
			}
		}
		// Run every frame so that viewport or content size changes update the zoom limits.
		UpdateMaximumScale();
		UpdateMinimumScale();
	}
	/// <summary>
	/// The maximum zoom fits the shortest pack plus twice the vertical padding into the viewport
	/// height. For example, 1080 / (500 + 2 × 20) = 2.0. The current scale is lowered only if it
	/// now exceeds that limit.
	/// </summary>
	private void UpdateMaximumScale()
	{
		if (minimumPackHeight != float.PositiveInfinity)
		{
			float maximumScale = scrollRect.viewport.rect.size.y / (minimumPackHeight + autoSize.padding.y * 2f);
			if (scrollRect.maximumScale != maximumScale)
			{
				scrollRect.maximumScale = maximumScale;
				if (scrollRect.scale > scrollRect.maximumScale)
				{
					scrollRect.scale = scrollRect.maximumScale;
					scrollRect.SyncScale();
				}
			}
		}
	}
	/// <summary>
	/// When the minimum changes, the current scale moves by the same ratio. For example, a minimum
	/// going from 0.5 to 0.4 takes a scale of 0.8 to 0.64.
	/// </summary>
	private void UpdateMinimumScale()
	{
		float minimumScale = UnityEngine.Mathf.Min(scrollRect.viewport.rect.size.x / scrollRect.content.rect.size.x, scrollRect.viewport.rect.size.y / scrollRect.content.rect.size.y, scrollRect.maximumScale);
		if (scrollRect.minimumScale != minimumScale)
		{
			scrollRect.scale *= minimumScale / scrollRect.minimumScale;
			scrollRect.minimumScale = minimumScale;
			scrollRect.SyncScale();
		}
	}
	/// <summary>
	/// Repeats Setup's state pass without animations. First it resets every badge scale to one,
	/// because Setup's tweens may have left some at zero. Unlike Setup, it reactivates icons in
	/// newly displayed packs and bases each line's end fades on whether its source and target icons
	/// are active.
	/// </summary>
	private void OnProgressChange()
	{
		bool[] displayedPackSet = new bool[levels.Packs.Count];
		LevelMetadata levelMetadata;
		foreach (LevelIcon levelIcon in icons)
		{
			levelIcon.locked.transform.localScale = UnityEngine.Vector3.one;
			levelIcon.completed.transform.localScale = UnityEngine.Vector3.one;
			levelIcon.unlockedBackground.transform.localScale = UnityEngine.Vector3.one;
			levelIcon.unlockedText.transform.localScale = UnityEngine.Vector3.one;
			levelIcon.completedText.transform.localScale = UnityEngine.Vector3.one;
			if (progress.IsCompleted(levelIcon.index) || progress.IsSecondaryCompleted(levelIcon.index))
			{
				levelIcon.state = LevelIconState.Completed;
			}
			else
			{
				levelIcon.state = (IsUnlocked(levelIcon) ? LevelIconState.Unlocked : LevelIconState.Locked);
			}
			if (levelIcon.state != LevelIconState.Locked)
			{
				levelMetadata = levels.Metadata[levelIcon.index];
				displayedPackSet[levelMetadata.pack] = true;
			}
			levelIcon.animator.enabled = (levelIcon.button.enabled = levelIcon.state != LevelIconState.Locked);
			levelIcon.SyncState();
		}
		foreach (LevelIcon icon in icons)
		{
			LevelMetadata iconMetadata = levels.Metadata[icon.index];
			icon.gameObject.SetActive(displayedPackSet[iconMetadata.pack]);
		}
		foreach (PackName packName in packs)
		{
			packName.gameObject.SetActive(displayedPackSet[packName.index]);
		}
		foreach (LevelConnectionLine levelConnectionLine in lines)
		{
			if (levelConnectionLine.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary)
			{
				levelConnectionLine.Dashed = !progress.IsSecondaryCompleted(levelConnectionLine.from.index);
			}
			else
			{
				levelConnectionLine.Dashed = !progress.IsCompleted(levelConnectionLine.from.index);
			}
			LevelMetadata fromMetadata = levels.Metadata[levelConnectionLine.from.index];
			LevelMetadata toMetadata = levels.Metadata[levelConnectionLine.to.index];
			LevelPack toPack = levels.Packs[toMetadata.pack];
			levelConnectionLine.SetColor();
			levelConnectionLine.FadeLeft = !levelConnectionLine.from.gameObject.activeSelf;
			levelConnectionLine.FadeRight = ((toPack.bonus && fromMetadata.pack != toMetadata.pack) || !levelConnectionLine.to.gameObject.activeSelf);
			levelConnectionLine.gameObject.SetActive(levelConnectionLine.from.gameObject.activeSelf);
		}
		container.GetComponent<AutoSizeRectTransform>().AutoSizeContainer();
		UpdateStarColours();
	}
	/// <summary>
	/// Completed icons use the yellow star controller. An icon with exactly one of primary or
	/// secondary completion switches to white if it has an outgoing Secondary-gated line. The
	/// checks below are tried in order, and the first one that matches applies its change and
	/// returns. This method only assigns controllers and never reverts one.
	/// </summary>
	private void UpdateStarColours()
	{
		foreach (LevelIcon levelIcon in icons)
		{
			bool completed = progress.IsCompleted(levelIcon.index);
			bool secondaryCompleted = progress.IsSecondaryCompleted(levelIcon.index);
			if (!completed && !secondaryCompleted)
			{
				continue;
			}
			if (levelIcon.animator.runtimeAnimatorController != levelIcon.yellowStarAnimatorController)
			{
				levelIcon.animator.runtimeAnimatorController = levelIcon.yellowStarAnimatorController;
			}
			// Both completed, or only one kind completed, are told apart here: equal flags mean
			// both are true, because the earlier check already skipped icons with neither.
			if (completed == secondaryCompleted)
			{
				continue;
			}
			foreach (LevelConnectionLine levelConnectionLine in lines)
			{
				if (levelConnectionLine.from == levelIcon && levelConnectionLine.to.prerequisites == LevelUnlockPrerequisiteLogicGate.Secondary)
				{
					levelIcon.animator.runtimeAnimatorController = levelIcon.whiteStarAnimatorController;
					break;
				}
			}
		}
		if (progress.HasCompletedFinalLevelWithFourMonoliths())
		{
			return;
		}
		if (progress.HasUnlockedFinalLevelFourMonoliths())
		{
			foreach (LevelIcon finalIcon in icons)
			{
				if (finalIcon.index == levels.Final)
				{
					finalIcon.animator.runtimeAnimatorController = finalIcon.whiteStarAnimatorController;
				}
			}
			return;
		}
		if (progress.HasCompletedFinalLevelWithTwoMonoliths())
		{
			foreach (LevelIcon secretIcon in icons)
			{
				if (levels.SecondStageSecretSolutionLevelIndices.Contains(secretIcon.index) && !progress.IsSecretCompleted(secretIcon.index))
				{
					secretIcon.animator.runtimeAnimatorController = secretIcon.whiteStarAnimatorController;
				}
			}
			return;
		}
		if (progress.HasUnlockedFinalLevelTwoMonoliths())
		{
			foreach (LevelIcon finalIcon in icons)
			{
				if (finalIcon.index == levels.Final)
				{
					finalIcon.animator.runtimeAnimatorController = finalIcon.whiteStarAnimatorController;
				}
			}
			return;
		}
		if (!progress.IsEveryLevelCompletedOrSecondaryCompleted())
		{
			return;
		}
		foreach (LevelIcon secretIcon in icons)
		{
			if (levels.FirstStageSecretSolutionLevelIndices.Contains(secretIcon.index) && !progress.IsSecretCompleted(secretIcon.index))
			{
				secretIcon.animator.runtimeAnimatorController = secretIcon.whiteStarAnimatorController;
			}
		}
	}
	private void ClearProgress()
	{
		progress.Clear();
		controller.ShowTitleScreen();
	}
	/// <summary>
	/// UnlockAllLevels overrides every gate. A gate value other than And, Or or Secondary counts as
	/// unlocked.
	/// </summary>
	private bool IsUnlocked(LevelIcon icon)
	{
		if (progress.UnlockAllLevels)
		{
			return true;
		}
		switch (icon.prerequisites)
		{
		case LevelUnlockPrerequisiteLogicGate.And:
			return IsUnlockedAnd(icon.index);
		case LevelUnlockPrerequisiteLogicGate.Or:
			return IsUnlockedOr(icon.index);
		case LevelUnlockPrerequisiteLogicGate.Secondary:
			return IsUnlockedSecondary(icon.index);
		default:
			return true;
		}
	}
	/// <summary>
	/// Unlocked when every incoming connection's source has a primary completion. A level with no
	/// incoming connection is unlocked.
	/// </summary>
	private bool IsUnlockedAnd(int index)
	{
		bool result = true;
		foreach (LevelConnection connection in levels.Connections)
		{
			if (connection.to == index && !progress.IsCompleted(connection.from))
			{
				result = false;
				break;
			}
		}
		return result;
	}
	/// <summary>
	/// Unlocked when any incoming source is completed, or when there are no incoming connections at
	/// all. Incoming connections with no completed source give false.
	/// </summary>
	private bool IsUnlockedOr(int index)
	{
		bool result = true;
		foreach (LevelConnection connection in levels.Connections)
		{
			if (connection.to == index)
			{
				if (progress.IsCompleted(connection.from))
				{
					return true;
				}
				result = false;
			}
		}
		return result;
	}
	/// <summary>
	/// Same rule as the Or gate, but it checks secondary completion.
	/// </summary>
	private bool IsUnlockedSecondary(int index)
	{
		bool result = true;
		foreach (LevelConnection connection in levels.Connections)
		{
			if (connection.to == index)
			{
				if (progress.IsSecondaryCompleted(connection.from))
				{
					return true;
				}
				result = false;
			}
		}
		return result;
	}
	public void PlayLevel(int level)
	{
		// Input is locked before the level starts so that no second tap can open another level.
		SetInteractable(interactable: false);
		controller.PlayLevel(level);
		sounds.Play(sounds.levelselect_open_level, audio);
	}
	public void OpenMenu()
	{
		SetInteractable(interactable: false);
		// If a transition is running, the menu fade waits until it ends.
		if (controller.Transitioning)
		{
			StartCoroutine(OpenMenuAfterTransition());
		}
		else
		{
			StartCoroutine(OpenMenuTransition());
		}
	}
	private System.Collections.IEnumerator OpenMenuAfterTransition()
	{
		while (controller.Transitioning)
		{
			yield return null;
		}
		StartCoroutine(OpenMenuTransition());
	}
	/// <summary>
	/// Runs for 0.5 s of unscaled time. The first half fades the map and its buttons out, and the
	/// second half fades the menu in. For example, time 0.4 gives t = 0.8, so the menu alpha is
	/// Cubic.Out(0.6).
	/// </summary>
	private System.Collections.IEnumerator OpenMenuTransition()
	{
		ui.menu.gameObject.SetActive(true);
		ui.menuButtons.gameObject.SetActive(true);
		float time = 0f;
		while (time < 0.5f)
		{
			time += UnityEngine.Time.unscaledDeltaTime;
			float t = time / 0.5f;
			if (t < 0.5f)
			{
				float alpha = 1f - Easing.Cubic.Out(t / 0.5f);
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				ui.menu.alpha = (ui.menuButtons.alpha = 0f);
			}
			else
			{
				group.alpha = (ui.buttons.alpha = 0f);
				float alpha = Easing.Cubic.Out((t - 0.5f) / 0.5f);
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			}
			yield return null;
		}
		ui.menu.alpha = (ui.menuButtons.alpha = 1f);
		ui.menu.interactable = (ui.menuButtons.interactable = true);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.closeMenu.gameObject);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
	}
	public void CloseMenu()
	{
		ui.menu.interactable = false;
		ui.menuButtons.interactable = false;
		StartCoroutine(CloseMenuTransition());
	}
	/// <summary>
	/// The reverse of OpenMenuTransition. Map input is restored only after the map is fully visible
	/// again.
	/// </summary>
	private System.Collections.IEnumerator CloseMenuTransition()
	{
		float time = 0f;
		while (time < 0.5f)
		{
			time += UnityEngine.Time.unscaledDeltaTime;
			float t = time / 0.5f;
			if (t < 0.5f)
			{
				group.alpha = (ui.buttons.alpha = 0f);
				float alpha = 1f - Easing.Cubic.Out(t / 0.5f);
				ui.menuButtons.alpha = alpha;
				ui.menu.alpha = alpha;
			}
			else
			{
				float alpha = Easing.Cubic.Out((t - 0.5f) / 0.5f);
				group.alpha = alpha;
				ui.buttons.alpha = alpha;
				ui.menu.alpha = (ui.menuButtons.alpha = 0f);
			}
			yield return null;
		}
		ui.menu.gameObject.SetActive(false);
		ui.menuButtons.gameObject.SetActive(false);
		group.alpha = (ui.buttons.alpha = 1f);
		SetInteractable(interactable: true);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(ui.openMenu.gameObject);
		UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
	}
	/// <summary>
	/// Searches inactive children too, so hidden icons are found, unlike the icons cache. The
	/// search is linear on every call and returns null when no icon has that index.
	/// </summary>
	public LevelIcon GetIcon(int index)
	{
		LevelIcon[] allIcons = GetComponentsInChildren<LevelIcon>(includeInactive: true);
		for (int i = 0; i < allIcons.Length; i++)
		{
			if (allIcons[i].index == index)
			{
				return allIcons[i];
			}
		}
		return null;
	}
	public void SetInteractable(bool interactable)
	{
		scrollRect.enabled = interactable;
		// StopMovement cancels any remaining scroll inertia when input is toggled.
		scrollRect.StopMovement();
		group.interactable = interactable;
		ui.buttons.interactable = interactable;
	}
	private void OnIconPointerUp(int index)
	{
		// A release that ends a drag does not open a level.
		if (!scrollRect.IsDragging())
		{
			PlayLevel(index);
		}
	}
}
