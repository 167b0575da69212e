/*
 * Drives every scene change in the game. Public calls such as Continue, PlayLevel,
 * ShowLevelSelect, ShowCredits and ShowTitleScreen go through TransitionTo, which starts a
 * transition coroutine at once or, while one is running, stores the request in a single queued
 * slot. Each transition coroutine additively loads its target scene through PreloadScene, animates
 * cameras, UI alpha and the shared material alpha, unloads the scene named by loadedScene, records
 * the new name and calls TransitionFinished, which starts the queued request or clears the
 * transitioning flag. The title screen lives in this object's own scene, so a null loadedScene
 * stands for it.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

// Controls transitions between scenes.

[RequireComponent(typeof(Progress))]
[RequireComponent(typeof(Profiles))]
public class FatController : MonoBehaviour {
    /// <summary>
    /// None doubles as "nothing queued" for queuedTransitionDestination, and StartTransition
    /// returns on it without marking a transition as running.
    /// </summary>
    private enum TransitionDestination : int {
        None = 0,
        TitleScreen = 1,
        LevelSelect = 2,
        Level = 3,
        Credits = 4
    }

    /// <summary>
    /// Levels are addressed by index into Metadata, and First is the fallback index wherever no
    /// last-played level is recorded.
    /// </summary>
    public LevelDatabase levels;

    public Sounds sounds;

    public Strings strings;

    /// <summary>
    /// Multiplies unscaled frame time while a request is queued, so a value above 1 hurries the
    /// running transition along once the player has already asked for the next one.
    /// </summary>
    public float queuedDeltaTimeScale;

    /// <summary>
    /// The alpha of this material and of beamMaterials is set together through SetMaterialsAlpha,
    /// and every fade that changes it sets it back to 1 when it ends.
    /// </summary>
    public Material trackCurveMaterial;

    public Material[] beamMaterials;

    /// <summary>
    /// Renders while only the title screen is showing. Transitions turn it off once a loaded scene
    /// brings its own camera.
    /// </summary>
    public GameObject placeholderCamera;

    /// <summary>
    /// Invoked at the end of both transitions into a level, after loadedScene already names the
    /// level scene.
    /// </summary>
    public UnityEvent onEnterLevel;

    /// <summary>
    /// Invoked at the end of LevelToLevelSelectTransition, after loadedScene already names the
    /// level select scene.
    /// </summary>
    public UnityEvent onExitLevel;

    /// <summary>
    /// The title screen is not a separate scene, so null is the value loadedScene holds while it
    /// shows. Comparisons against this constant therefore test for "nothing loaded".
    /// </summary>
    const string scene_TitleScreen = null;

    const string scene_LevelSelect = "Level Select";

    /// <summary>
    /// Shader property ID for "_alpha", cached in Awake. SetMaterialsAlpha depends on Awake having
    /// run first.
    /// </summary>
    int ALPHA;

    /// <summary>
    /// The one additive load in flight, shared by all PreloadScene calls together with
    /// preloadedScene. Both fields are cleared once that load completes.
    /// </summary>
    AsyncOperation preload;

    string preloadedScene;

    /// <summary>
    /// Name of the content scene currently shown, or null for the title screen. Transitions read it
    /// to pick their animation and unload it after the new scene is in place.
    /// </summary>
    string loadedScene;

    Config config;

    Profiles profiles;

    Progress progress;

    Music music;

    /// <summary>
    /// True from StartTransition until TransitionFinished finds nothing queued, so it stays true
    /// across a chain of queued transitions. While it is true, TransitionTo queues requests instead
    /// of starting them.
    /// </summary>
    bool transitioning;

    /// <summary>
    /// Holds only one request, so a later TransitionTo during the same transition overwrites it.
    /// For example, ShowCredits followed by ShowLevelSelect leaves only LevelSelect to run.
    /// </summary>
    TransitionDestination queuedTransitionDestination;

    /// <summary>
    /// Read only when the queued destination is Level.
    /// </summary>
    int queuedTransitionIndex;

    TitleScreen titleScreen;

    /// <summary>
    /// Uses unscaled time, so transitions run whatever Time.timeScale is. With queuedDeltaTimeScale
    /// 2, a 1-second transition that gets a request halfway through finishes after about 0.75 s.
    /// </summary>
    float transitionDeltaTime {
        get {
            return queuedTransitionDestination == TransitionDestination.None ? Time.unscaledDeltaTime : Time.unscaledDeltaTime * queuedDeltaTimeScale;
        }
    }

    public string Scene {
        get {
            return loadedScene;
        }
    }

    public bool Transitioning {
        get {
            return transitioning;
        }
    }

    /// <summary>
    /// Music and TitleScreen are looked up with FindObjectOfType, so they must already exist when
    /// this runs. The language is set here, before anything else reads strings.
    /// </summary>
    void Awake () {
        config = GetComponent<Config>();
        profiles = GetComponent<Profiles>();
        progress = GetComponent<Progress>();
        music = FindObjectOfType<Music>();
        titleScreen = FindObjectOfType<TitleScreen>();

        SetLanguage();

        profiles.Load();

        ALPHA = Shader.PropertyToID("_alpha");
    }

    void Start () {
        // Because && binds tighter than ||, this signs in on iPhone every time and on Android only
        // while config.ShouldLogIn is set. OnAuthenticate stores the result.
        if(Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android && config.ShouldLogIn) {
            Social.localUser.Authenticate(OnAuthenticate);
        }

        Scene activeScene = SceneManager.GetActiveScene();

        // If the active scene is this object's scene, the game started at the title screen.
        // Otherwise another scene was active at launch: that scene is adopted as loadedScene, the
        // title UI is hidden, and the default profile and progress are loaded directly.
        if(activeScene == gameObject.scene) {
            sounds.Loop(sounds.music_menu, music.menu.audio, true);
        }
        else {
            placeholderCamera.SetActive(false);
            titleScreen.gameObject.SetActive(false);

            loadedScene = activeScene.name;

            // New GameObjects are created in the active scene. Making this scene active keeps them
            // out of the content scene that a later transition unloads.
            SceneManager.SetActiveScene(gameObject.scene);

            profiles.OpenDefault();

            progress.Load();
        }

        // Runs once per config. On a fullscreen display at least 2000 pixels wide, the resolution
        // is halved, for example 2560x1440 becomes 1280x720. The flag is saved even when no
        // halving happens.
        if(Screen.fullScreen && !config.HasAutoSetResolution) {
            if(Screen.width >= 2000) {
                Resolution resolution = Screen.currentResolution;
                Screen.SetResolution(resolution.width / 2, resolution.height / 2, true);
            }

            config.HasAutoSetResolution = true;
            config.Save();
        }
    }

    /// <summary>
    /// Resets the material alpha, so a fade cut off by disabling does not leave track and beam
    /// materials partly transparent.
    /// </summary>
    void OnDisable () {
        SetMaterialsAlpha(1f);
    }

    /// <summary>
    /// Picks the saved config language first, then the system language, then the strings default,
    /// taking the first one the strings support.
    /// </summary>
    void SetLanguage () {
        if(strings.IsSupported(config.Language)) {
            strings.language = config.Language;
        }
        else if(strings.IsSupported(Application.systemLanguage)) {
            strings.language = Application.systemLanguage;
        }
        else {
            strings.language = strings.defaultLanguage;
        }
    }

    /// <summary>
    /// Reloads progress from storage before deciding where to go. A LastPlayed of -1 means no level
    /// is recorded, so play starts from levels.First.
    /// </summary>
    public void Continue () {
        progress.Load();

        if(!progress.IsPlaying()) {
            ShowLevelSelect();
        }
        else {
            int levelIndex = progress.LastPlayed;

            if(levelIndex == -1) {
                levelIndex = levels.First;
            }

            PlayLevel(levelIndex);
        }
    }

    /// <summary>
    /// The default index of -1 is used for every destination except Level.
    /// </summary>
    void TransitionTo (TransitionDestination transitionDestination, int index = -1) {
        if(transitioning) {
            QueueTransition(transitionDestination, index);
        }
        else {
            StartTransition(transitionDestination, index);
        }
    }

    void QueueTransition (TransitionDestination transitionDestination, int index) {
        queuedTransitionDestination = transitionDestination;
        queuedTransitionIndex = index;
    }

    /// <summary>
    /// Each Actually* method only starts a coroutine, and that coroutine is responsible for calling
    /// TransitionFinished when it ends.
    /// </summary>
    void StartTransition (TransitionDestination transitionDestination, int index) {
        switch(transitionDestination) {
            case TransitionDestination.None:
                return;
            case TransitionDestination.TitleScreen:
                ActuallyShowTitleScreen();
                break;
            case TransitionDestination.LevelSelect:
                ActuallyShowLevelSelect();
                break;
            case TransitionDestination.Level:
                ActuallyPlayLevel(index);
                break;
            case TransitionDestination.Credits:
                ActuallyShowCredits();
                break;
        }

        transitioning = true;
    }

    /// <summary>
    /// A queued request starts here while transitioning stays true. The slot is cleared afterwards,
    /// so transitionDeltaTime drops back to normal speed for the new transition.
    /// </summary>
    void TransitionFinished () {
        if(queuedTransitionDestination == TransitionDestination.None) {
            transitioning = false;
        }
        else {
            StartTransition(queuedTransitionDestination, queuedTransitionIndex);
            queuedTransitionDestination = TransitionDestination.None;
        }
    }

    public void ShowTitleScreen () {
        TransitionTo(TransitionDestination.TitleScreen);
    }

    /// <summary>
    /// Starts a fade of the given length. ShowTitleScreen uses the default of one second.
    /// </summary>
    void ActuallyShowTitleScreen (float duration = 1f) {
        StartCoroutine(FadeInTitleScreen(duration));
    }

    // Level

    public void PlayLevel (int index) {
        TransitionTo(TransitionDestination.Level, index);
    }

    void ActuallyPlayLevel (int index) {
        LevelMetadata metadata = levels.Metadata[index];

        // The level is recorded as being played and saved before any animation, so Continue
        // returns to it.
        progress.Playing(index);
        progress.Save();

        // The zoom-from-icon animation is used only when level select is loaded. Every other case
        // uses the title-screen intro.
        if(loadedScene == scene_LevelSelect) {
            StartCoroutine(LevelSelectToLevelTransition(index));
        }
        else {
            StartCoroutine(TitleScreenToLevelTransition(index));
        }
    }

    // Level Select

    public void ShowLevelSelect () {
        TransitionTo(TransitionDestination.LevelSelect);
    }

    /// <summary>
    /// Calls progress.LevelSelect and saves, then chooses the animation by loadedScene: null means
    /// the title screen, "Credits" means credits, and anything else is treated as a level scene.
    /// </summary>
    void ActuallyShowLevelSelect () {
        progress.LevelSelect();
        progress.Save();

        if(loadedScene == scene_TitleScreen) {
            StartCoroutine(TitleScreenToLevelSelectTransition());
        }
        else if(loadedScene == scene_Credits) {
            StartCoroutine(CreditsToLevelSelectTransition());
        }
        else {
            StartCoroutine(LevelToLevelSelectTransition());
        }
    }

    // Credits

    const string scene_Credits = "Credits";

    public void ShowCredits () {
        TransitionTo(TransitionDestination.Credits);
    }

    /// <summary>
    /// Chooses the animation the same way: null means the title screen, level select has its own
    /// path, and any other scene goes through LevelToCreditsTransition.
    /// </summary>
    void ActuallyShowCredits () {
        progress.LevelSelect();
        progress.Save();

        if(loadedScene == scene_TitleScreen) {
            StartCoroutine(TitleScreenToCreditsTransition());
        }
        else if(loadedScene == scene_LevelSelect) {
            StartCoroutine(LevelSelectToCreditsTransition());
        }
        else {
            StartCoroutine(LevelToCreditsTransition());
        }
    }

    /// <summary>
    /// Several transitions share the preload and preloadedScene fields. A load in flight for a
    /// different scene is unloaded first. A load already running for the same scene is reused
    /// rather than started again.
    /// </summary>
    IEnumerator PreloadScene (string scene, bool allowSceneActivation = false) {
        if(preload != null && preloadedScene != scene) {
            Debug.Log($"Unloading scene that was preloading: {preloadedScene}");
            yield return SceneManager.UnloadSceneAsync(preloadedScene);
            preload = null;
            preloadedScene = null;
        }

        if(preload == null) {
            preload = SceneManager.LoadSceneAsync(scene, LoadSceneMode.Additive);

            if(!allowSceneActivation) {
                // With activation held back, Unity stops an async load short of completion and
                // isDone stays false. The wait loop below then ends only when another call
                // replaces or clears the shared fields.
                preload.allowSceneActivation = false; // prevent the loaded scene from calling Start, etc.
            }

            preloadedScene = scene;
        }

        if(allowSceneActivation) {
            preload.allowSceneActivation = true;
        }

        while(Application.isPlaying) {
            // Another PreloadScene call has taken over the shared fields, so this call leaves them
            // alone and exits.
            if(preloadedScene != scene || preload == null) {
                yield break;
            }

            if(!preload.isDone) {
                yield return null;
            }
            else {
                break;
            }
        }

        // Clearing the shared fields lets the next call start a fresh load instead of reusing a
        // finished one.
        preload = null;
        preloadedScene = null;
    }

    /// <summary>
    /// Starts SetSceneTransition itself and returns the same enumerator. A null scene starts
    /// nothing and returns null.
    /// </summary>
    IEnumerator SetScene (string scene) {
        if(scene != null) {
            IEnumerator transition = SetSceneTransition(scene);

            StartCoroutine(transition);

            return transition;
        }

        return null;
    }

    /// <summary>
    /// The new scene is fully loaded and activated before the old one is unloaded, so both exist
    /// briefly. When loadedScene is null, as from the title screen, nothing is unloaded.
    /// </summary>
    IEnumerator SetSceneTransition (string scene) {
        yield return StartCoroutine(PreloadScene(scene, true));

        if(loadedScene != null) {
            yield return SceneManager.UnloadSceneAsync(loadedScene);
        }

        loadedScene = scene;
    }

    /// <summary>
    /// Zooms from the clicked level icon into the level. The level camera starts zoomed so the
    /// island appears at the icon's size, while the level select container grows by the inverse
    /// ratio. Both move together so icon and island stay aligned until the level fills the screen.
    /// </summary>
    IEnumerator LevelSelectToLevelTransition (int index) {
        const float overallDuration = 1f;
        const float islandFadeInDuration = 0.25f;
        const float levelAnimationDuration = 6.25f;

        LevelMetadata metadata = levels.Metadata[index];
        string scene = metadata.filename;

        Camera levelSelectCamera = Camera.main;

        LevelSelect levelSelect = FindObjectOfType<LevelSelect>();
        LevelIcon levelIcon = levelSelect.GetIcon(index);
        RectTransform levelIconTransform = levelIcon.GetComponent<RectTransform>();

        levelSelect.SetInteractable(false);

        // Icon positions are read below, after any pack unlock animation has finished moving
        // things.
        while(levelSelect.showingPackUnlockAnimation) {
            yield return null;
        }

        // The FindObjectOfType and Find calls that follow need the level scene loaded and active.
        // The level select camera is turned off so the level camera takes over.
        yield return StartCoroutine(PreloadScene(scene, true));

        levelSelectCamera.gameObject.SetActive(false);

        Game game = FindObjectOfType<Game>();
        LevelUI gameUI = FindObjectOfType<LevelUI>();
        AutoSizeCamera autoSize = FindObjectOfType<AutoSizeCamera>();
        Camera camera = autoSize.GetComponent<Camera>();

        GameObject island = GameObject.Find("island");
        Renderer islandRenderer = island.GetComponent<Renderer>();
        Bounds islandBounds = islandRenderer.bounds;

        Level level = FindObjectOfType<Level>();
        TrackCurve[] trackCurves = level.container.GetComponentsInChildren<TrackCurve>();
        Locomotive[] locomotives = level.container.GetComponentsInChildren<Locomotive>();
        Carriage[] carriages = level.container.GetComponentsInChildren<Carriage>();

        Vector2 screenCenter = new Vector2(Screen.width, Screen.height) / 2f;

        float levelIconWidth = levelIconTransform.rect.width * levelSelect.container.localScale.x;
        float islandScreenWidth = camera.WorldToScreenPoint(camera.transform.TransformPoint(new Vector3(islandBounds.max.x, 0f, 0f))).x;
        // Half the icon's on-screen width divided by the screen x of the island's right edge,
        // corrected by autoSize.Scale. For example, a 200 px icon at container scale 1, an island
        // edge at x=800 and Scale 1 give 100/800 = 0.125.
        float initialZoom = (levelIconWidth * 0.5f / islandScreenWidth) / autoSize.Scale;
        float finalZoom = 1f;
        // Icon position moved 30 units down, scaled with the container, measured from the screen
        // centre, plus the camera offset.
        Vector2 initialCenter = autoSize.Offset + ((Vector2) levelIconTransform.position) + new Vector2(0f, -30f) * levelSelect.container.localScale.x - screenCenter;
        Vector2 finalCenter = Vector2.zero;

        Vector3 initialContainerScale = levelSelect.container.localScale;
        // The container grows by 1/initialZoom, for example ×8 for a zoom of 0.125, matching the
        // camera's zoom from icon size to full size.
        Vector3 finalContainerScale = (initialContainerScale * finalZoom) / initialZoom;
        Vector2 initialContainerPosition = levelSelect.container.anchoredPosition;
        Vector2 finalContainerPosition = (initialContainerPosition - initialCenter + autoSize.Offset) * finalContainerScale.x / initialContainerScale.x;

        // Track, locomotives and carriages stay hidden until eased t passes islandFadeInDuration,
        // so the zoom starts with only the island visible.
        foreach(TrackCurve trackCurve in trackCurves) {
            trackCurve.gameObject.SetActive(false);
        }

        foreach(Locomotive locomotive in locomotives) {
            locomotive.gameObject.SetActive(false);
        }

        foreach(Carriage carriage in carriages) {
            carriage.gameObject.SetActive(false);
        }

        autoSize.interactable = false;

        // The intro lasts 6.25 s, far longer than this 1-second camera move, so it keeps playing
        // after the transition finishes.
        game.StartIntro(levelAnimationDuration);

        float elapsed = 0f;
        bool shownCurves = false;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;
            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            // 1 - 4t fades level select out over the first quarter of eased t, reaching 0 at
            // t=0.25. 4t - 3 fades the level buttons in over the last quarter, from 0 at t=0.75 to
            // 1 at t=1.
            levelSelect.group.alpha = Mathf.Clamp01(1f - t * 4f);
            levelSelect.ui.buttons.alpha = Mathf.Clamp01(1f - t * 4f);
            gameUI.buttons.alpha = Mathf.Clamp01(t * 4f - 3f);

            autoSize.zoom = Mathf.Lerp(initialZoom, finalZoom, t);
            autoSize.center = Vector2.Lerp(initialCenter, finalCenter, t);
            levelSelect.container.localScale = Vector3.Lerp(initialContainerScale, finalContainerScale, t);
            levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);

            // Done once: the hidden objects are switched on and each locomotive's running sound
            // starts as t crosses 0.25.
            if(!shownCurves && t > islandFadeInDuration) {
                shownCurves = true;

                foreach(TrackCurve trackCurve in trackCurves) {
                    trackCurve.gameObject.SetActive(true);
                }

                foreach(Locomotive locomotive in locomotives) {
                    locomotive.gameObject.SetActive(true);
                    sounds.Loop(sounds.train_going, locomotive.audio, false);
                }

                foreach(Carriage carriage in carriages) {
                    carriage.gameObject.SetActive(true);
                }
            }

            if(t > islandFadeInDuration) {
                // islandFadeInDuration is both the start point and the length of the material
                // fade. Alpha goes from 0 at t=0.25 to 1 at t=0.5.
                SetMaterialsAlpha(Mathf.Clamp01((t - islandFadeInDuration) / islandFadeInDuration));
            }

            yield return null;
        }

        // Elapsed can pass overallDuration on the last frame, so end values are assigned again
        // after the loop.
        SetMaterialsAlpha(1f);
        gameUI.buttons.alpha = 1f;

        autoSize.interactable = true;

        autoSize.zoom = finalZoom;
        autoSize.center = finalCenter;

        // Level select is unloaded only now, because its container was animated through the whole
        // zoom.
        yield return SceneManager.UnloadSceneAsync(loadedScene);

        loadedScene = scene;

        onEnterLevel.Invoke();

        TransitionFinished();
    }

    /// <summary>
    /// The reverse of LevelSelectToLevelTransition. The level camera zooms out from full size until
    /// the island matches the icon of the last played level, or of levels.First if none is
    /// recorded. At the same time the level select container shrinks from an enlarged scale back to
    /// its layout scale.
    /// </summary>
    IEnumerator LevelToLevelSelectTransition () {
        const string scene = scene_LevelSelect;
        const float overallDuration = 1f;
        const float islandFadeOutDuration = 0.25f;

        Game game = FindObjectOfType<Game>();
        LevelUI gameUI = FindObjectOfType<LevelUI>();
        AutoSizeCamera autoSize = FindObjectOfType<AutoSizeCamera>();
        Camera camera = autoSize.GetComponent<Camera>();

        GameObject island = GameObject.Find("island");
        Renderer islandRenderer = island.GetComponent<Renderer>();
        Bounds islandBounds = islandRenderer.bounds;

        Level level = FindObjectOfType<Level>();
        TrackCurve[] trackCurves = level.container.GetComponentsInChildren<TrackCurve>();
        Locomotive[] locomotives = level.container.GetComponentsInChildren<Locomotive>();
        Carriage[] carriages = level.container.GetComponentsInChildren<Carriage>();

        Simulator simulator = FindObjectOfType<Simulator>();

        game.SetInteractable(false);

        yield return StartCoroutine(PreloadScene(scene, true));

        GameObject levelSelectCamera = GameObject.Find("Level Select Camera");
        LevelSelect levelSelect = FindObjectOfType<LevelSelect>();

        int lastPlayed = progress.LastPlayed;

        if(lastPlayed < 0) {
            lastPlayed = levels.First;
        }

        LevelIcon levelIcon = levelSelect.GetIcon(lastPlayed);
        RectTransform levelIconTransform = levelIcon.GetComponent<RectTransform>();

        levelSelect.SetInteractable(false);

        levelSelectCamera.SetActive(false);

        // Level select is hidden right away, so the frame spent on layout shows nothing from it.
        levelSelect.group.alpha = 0f;
        levelSelect.ui.buttons.alpha = 0f;

        // The icon's rect and position are read after this frame, once layout has placed them.
        yield return null; // allow layout fitters to layout contents

        Vector2 screenCenter = new Vector2(Screen.width, Screen.height) / 2f;

        float levelIconWidth = levelIconTransform.rect.width * levelSelect.container.localScale.x;
        float islandScreenWidth = camera.WorldToScreenPoint(camera.transform.TransformPoint(new Vector3(islandBounds.max.x, 0f, 0f))).x;
        float finalZoom = (levelIconWidth * 0.5f / islandScreenWidth) / autoSize.Scale;
        float initialZoom = 1f;
        Vector2 finalCenter = ((Vector2) levelIconTransform.position) + new Vector2(0f, -30f) * levelSelect.container.localScale.x - screenCenter;
        // The camera offset is moved into the starting centre and then zeroed.
        // initialContainerPosition below is computed with the zeroed offset.
        Vector2 initialCenter = -autoSize.Offset;

        autoSize.Offset = Vector2.zero;

        Vector3 finalContainerScale = levelSelect.container.localScale;
        Vector3 initialContainerScale = (finalContainerScale * initialZoom) / finalZoom;
        Vector2 finalContainerPosition = levelSelect.container.anchoredPosition;
        Vector2 initialContainerPosition = (finalContainerPosition - finalCenter + autoSize.Offset) * initialContainerScale.x / finalContainerScale.x;

        float elapsed = 0f;
        bool hiddenCurves = false;
        bool hiddenTrains = false;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;
            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            levelSelect.group.alpha = Mathf.Clamp01(t * 4f - 3f);
            levelSelect.ui.buttons.alpha = Mathf.Clamp01(t * 4f - 3f);
            gameUI.buttons.alpha = Mathf.Clamp01(1f - t * 4f);

            // The level UI is disabled once its buttons are fully faded, which happens at eased
            // t=0.25.
            if(gameUI.gameObject.activeSelf && gameUI.buttons.alpha == 0f) {
                gameUI.gameObject.SetActive(false);
            }

            autoSize.zoom = Mathf.Lerp(initialZoom, finalZoom, t);
            autoSize.center = Vector2.Lerp(initialCenter, finalCenter, t);
            levelSelect.container.localScale = Vector3.Lerp(initialContainerScale, finalContainerScale, t);
            levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);

            // Done once, at t past 0.25. Only the locomotives and carriages that
            // simulator.ShouldHide picks are hidden.
            if(!hiddenTrains && t > islandFadeOutDuration) {
                hiddenTrains = true;

                foreach(Locomotive locomotive in locomotives) {
                    if(simulator.ShouldHide(locomotive)) {
                        locomotive.gameObject.SetActive(false);
                    }
                }

                foreach(Carriage carriage in carriages) {
                    if(simulator.ShouldHide(carriage)) {
                        carriage.gameObject.SetActive(false);
                    }
                }
            }

            if(!hiddenCurves) {
                // 1.5 - 4t holds alpha at 1 until t=0.125 and reaches 0 at t=0.375. The curves are
                // switched off, and level select input is re-enabled, once t passes 0.5.
                SetMaterialsAlpha(Mathf.Clamp01(1.5f - t * 4f));

                if(t > 0.5f) {
                    hiddenCurves = true;

                    foreach(TrackCurve trackCurve in trackCurves) {
                        trackCurve.gameObject.SetActive(false);
                    }

                    levelSelect.group.interactable = true;
                }
            }

            yield return null;
        }

        levelSelect.group.alpha = 1f;
        levelSelect.ui.buttons.alpha = 1f;
        SetMaterialsAlpha(1f);

        levelSelect.container.localScale = finalContainerScale;
        levelSelect.container.anchoredPosition = finalContainerPosition;

        // The level camera is switched off and the level select camera back on before the level
        // scene is unloaded.
        camera.gameObject.SetActive(false);
        levelSelectCamera.SetActive(true);

        levelSelect.SetInteractable(true);

        yield return SceneManager.UnloadSceneAsync(loadedScene);

        loadedScene = scene;

        onExitLevel.Invoke();
        
        TransitionFinished();
    }

    /// <summary>
    /// The content scene is unloaded before the title screen is shown again. The title then fades
    /// in with cubic ease-out over the given duration.
    /// </summary>
    IEnumerator FadeInTitleScreen (float duration) {
        if(loadedScene != null) {
            yield return SceneManager.UnloadSceneAsync(loadedScene);
        }

        loadedScene = null;

        placeholderCamera.SetActive(true);
        titleScreen.gameObject.SetActive(true);

        titleScreen.group.alpha = 0f;

        float elapsed = 0f;

        while(elapsed < duration) {
            elapsed += transitionDeltaTime;
            float t = elapsed / duration;

            titleScreen.group.alpha = Easing.Cubic.Out(t);

            yield return null;
        }

        titleScreen.group.alpha = 1f;

        TransitionFinished();
    }

    /// <summary>
    /// Takes 2 seconds and never unloads anything, because loadedScene is null here. The title
    /// content slides upward and fades as 1 - t. Level select fades in from t=0.5, and its buttons
    /// over the last quarter. Scrolling stays disabled while the viewport offsets are driven.
    /// </summary>
    IEnumerator TitleScreenToLevelSelectTransition () {
        const string scene = scene_LevelSelect;
        const float overallDuration = 2f;
        const float titleScreenFadeOutDuration = 0.5f;
        const float levelSelectFadeInDuration = 0.5f;
        const float buttonsFadeInDuration = 0.25f;

        yield return StartCoroutine(PreloadScene(scene, true));

        placeholderCamera.SetActive(false);
        
        LevelSelect levelSelect = FindObjectOfType<LevelSelect>();

        levelSelect.ui.buttons.alpha = 0f;
        levelSelect.group.alpha = 0f;
        levelSelect.scrollRect.enabled = false;

        float elapsed = 0f;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;
            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            // Title content rises by half of container height plus content yMax, scaled by t, with
            // offsetMin following offsetMax so the content keeps its size.
            titleScreen.content.offsetMax = new Vector3(titleScreen.content.offsetMax.x, (titleScreen.container.sizeDelta.y + titleScreen.content.rect.yMax) * 0.5f * t);
            titleScreen.content.offsetMin = new Vector3(titleScreen.content.offsetMin.x, titleScreen.content.offsetMax.y);
            titleScreen.group.alpha = 1f - t;

            if(t > titleScreenFadeOutDuration) {
                levelSelect.group.alpha = (t - titleScreenFadeOutDuration) / levelSelectFadeInDuration;
                // Viewport starts 12.5% of screen height low and eases to 0. For example, at t=0.5
                // on a 1080 px screen it sits at -67.5.
                levelSelect.scrollRect.viewport.offsetMax = new Vector3(levelSelect.scrollRect.viewport.offsetMax.x, -Screen.height * 0.125f * (1f - t));
                levelSelect.scrollRect.viewport.offsetMin = new Vector3(levelSelect.scrollRect.viewport.offsetMin.x, levelSelect.scrollRect.viewport.offsetMax.y);
            }

            if(t > 1f - buttonsFadeInDuration) {
                levelSelect.ui.buttons.alpha = (t - (1f - buttonsFadeInDuration)) / buttonsFadeInDuration;
            }

            yield return null;
        }

        levelSelect.ui.buttons.alpha = 1f;
        levelSelect.group.alpha = 1f;
        levelSelect.scrollRect.enabled = true;
        levelSelect.scrollRect.viewport.offsetMax = Vector3.zero;
        levelSelect.scrollRect.viewport.offsetMin = Vector3.zero;

        titleScreen.gameObject.SetActive(false);

        loadedScene = scene;

        TransitionFinished();
    }

    /// <summary>
    /// Brings the level in under the sliding title screen. The camera tilts from flat to the
    /// level's edit rotation and rises into place through UpdateIntroCamera. Track and beam
    /// materials reach full alpha at t=0.25. The level buttons fade in over the last quarter of the
    /// 2 seconds.
    /// </summary>
    IEnumerator TitleScreenToLevelTransition (int index) {
        const float overallDuration = 2f;
        const float islandFadeInDuration = 0.25f;
        const float buttonsFadeInDuration = 0.25f;
        const float levelAnimationDuration = 5f;

        LevelMetadata metadata = levels.Metadata[index];
        string scene = metadata.filename;

        yield return StartCoroutine(PreloadScene(scene, true));

        placeholderCamera.SetActive(false);

        Game game = FindObjectOfType<Game>();
        LevelUI gameUI = FindObjectOfType<LevelUI>();
        AutoSizeCamera autoSize = FindObjectOfType<AutoSizeCamera>();

        gameUI.buttons.alpha = 0f;

        // The camera is posed at t=0 before the first rendered frame, so it does not flash at its
        // final position.
        UpdateIntroCamera(autoSize, game.EditCameraRotation, 0f);

        autoSize.interactable = false;

        SetMaterialsAlpha(0f);

        game.StartIntro(levelAnimationDuration);

        // Every Locomotive in all loaded scenes gets its running sound started.
        Locomotive[] locomotives = FindObjectsOfType<Locomotive>();

        foreach(Locomotive locomotive in locomotives) {
            sounds.Loop(sounds.train_going, locomotive.audio, false);
        }

        float elapsed = 0f;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;
            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            titleScreen.content.offsetMax = new Vector3(titleScreen.content.offsetMax.x, (titleScreen.container.sizeDelta.y + titleScreen.content.rect.yMax) * 0.5f * t);
            titleScreen.content.offsetMin = new Vector3(titleScreen.content.offsetMin.x, titleScreen.content.offsetMax.y);
            titleScreen.group.alpha = 1f - t;

            UpdateIntroCamera(autoSize, game.EditCameraRotation, t);

            SetMaterialsAlpha(Mathf.Clamp01(t / islandFadeInDuration));

            if(t > 1f - buttonsFadeInDuration) {
                gameUI.buttons.alpha = (t - (1f - buttonsFadeInDuration)) / buttonsFadeInDuration;
            }

            yield return null;
        }

        UpdateIntroCamera(autoSize, game.EditCameraRotation, 1f);

        autoSize.interactable = true;

        SetMaterialsAlpha(1f);
        gameUI.buttons.alpha = 1f;

        titleScreen.gameObject.SetActive(false);

        loadedScene = scene;

        onEnterLevel.Invoke();

        TransitionFinished();
    }

    /// <summary>
    /// Swaps in credits with no animation. The title is hidden only after SetSceneTransition has
    /// loaded the credits scene, which brings its own camera.
    /// </summary>
    IEnumerator TitleScreenToCreditsTransition () {
        yield return StartCoroutine(SetSceneTransition(scene_Credits));

        placeholderCamera.SetActive(false);
        titleScreen.gameObject.SetActive(false);

        TransitionFinished();
    }

    /// <summary>
    /// Menu input is disabled before the credits scene loads, so nothing can be clicked during the
    /// crossfade. The camera target then descends 10 units while the options menu slides up by half
    /// the screen.
    /// </summary>
    IEnumerator LevelSelectToCreditsTransition () {
        const string scene = scene_Credits;
        const float overallDuration = 2f;

        GameObject levelSelectCamera = GameObject.Find("Level Select Camera");
        LevelSelectButtons levelSelectButtons = FindObjectOfType<LevelSelectButtons>();
        OptionsMenu optionsMenu = FindObjectOfType<OptionsMenu>();
        RectTransform optionsMenuRectTransform = optionsMenu.GetComponent<RectTransform>();

        levelSelectButtons.menu.interactable = false;
        levelSelectButtons.menuButtons.interactable = false;

        yield return StartCoroutine(PreloadScene(scene, true));

        levelSelectCamera.SetActive(false);

        // Credits music starts after sounds.creditsMusicDelay while the menu music fades out.
        sounds.PlayAfter(sounds.music_credits, music.credits.audio, sounds.creditsMusicDelay);
        music.credits.Volume = 1f;
        music.FadeOut(music.menu, sounds.levelSelectToCreditsFadeDuration);

        Credits credits = FindObjectOfType<Credits>();
        MoveTrainAlongSpline moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();

        credits.buttons.interactable = false;
        credits.buttons.alpha = 0f;
        credits.text.alpha = 0f;

        Vector3 finalCameraTargetOffset = moveTrainAlongSpline.cameraTargetOffset;
        Vector3 initialCameraTargetOffset = finalCameraTargetOffset + new Vector3(0f, 10f, 0f);
        Vector2 initialOptionsMenuPosition = optionsMenuRectTransform.anchoredPosition;
        Vector2 finalOptionsMenuPosition = initialOptionsMenuPosition + new Vector2(0f, Screen.height * 0.5f);

        float elapsed = 0f;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;

            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            levelSelectButtons.menu.alpha = Mathf.Clamp01(1f - t * 4f);
            levelSelectButtons.menuButtons.alpha = Mathf.Clamp01(1f - t * 4f);

            credits.buttons.alpha = Mathf.Clamp01(t * 4f - 3f);
            credits.text.alpha = Mathf.Clamp01(t * 4f - 3f);

            moveTrainAlongSpline.cameraTargetOffset = Vector3.Lerp(initialCameraTargetOffset, finalCameraTargetOffset, t);
            // UpdateCamera is called every frame, so the camera follows the changed target offset
            // immediately.
            moveTrainAlongSpline.UpdateCamera();

            optionsMenuRectTransform.anchoredPosition = Vector2.Lerp(initialOptionsMenuPosition, finalOptionsMenuPosition, t);

            yield return null;
        }

        credits.buttons.interactable = true;
        credits.buttons.alpha = 1f;
        credits.text.alpha = 1f;

        moveTrainAlongSpline.cameraTargetOffset = finalCameraTargetOffset;

        yield return SceneManager.UnloadSceneAsync(loadedScene);

        loadedScene = scene;

        TransitionFinished();
    }

    /// <summary>
    /// Carries the level's first train into the credits scene. The train is placed on the credits
    /// spline, and the camera blends from the level view to the credits camera. After a fixed hold,
    /// the credits buttons fade in. All timing uses unscaled or plain seconds, not
    /// transitionDeltaTime, so a queued request does not speed it up.
    /// </summary>
    IEnumerator LevelToCreditsTransition () {
        const string scene = scene_Credits;
        float duration = 5f;

        Game game = FindObjectOfType<Game>();
        LevelUI gameUI = FindObjectOfType<LevelUI>();
        AutoSizeCamera autoSize = FindObjectOfType<AutoSizeCamera>();
        Camera levelCamera = autoSize.GetComponent<Camera>();
        AudioListener levelCameraAudioListener = autoSize.GetComponent<AudioListener>();
        Level level = game.GetComponent<Level>();
        Simulator simulator = game.GetComponent<Simulator>();
        Train train = simulator.Trains[0];
        // The exit is looked up while the level scene is still the only content loaded. Code below
        // uses its transform and Open, so a null result cannot be handled here.
        Door outerExit = FindOuterExit(level, train.locomotive);

        game.SetInteractable(false);

        yield return StartCoroutine(PreloadScene(scene, true));

        // Only the Camera and AudioListener components are disabled, not the object, so the
        // credits camera blend can still read the level camera as its starting view.
        levelCamera.enabled = false;
        levelCameraAudioListener.enabled = false;

        sounds.PlayAfter(sounds.music_credits, music.credits.audio, sounds.creditsMusicDelay);
        music.credits.Volume = 1f;

        Credits credits = FindObjectOfType<Credits>();

        GameObject creditsCamera = GameObject.Find("Credits Camera");
        BlendCamera creditsCameraBlend = creditsCamera.GetComponent<BlendCamera>();

        GameObject creditsCameraOffset = GameObject.Find("Credits Camera Offset");

        MoveTrainAlongSpline moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();
        GameObject creditsCurve = GameObject.Find("Credits Curve");

        // Credits sit one unit behind the exit door in the door's own space, raised 0.3, and
        // turned -90 degrees about y.
        credits.transform.position = outerExit.transform.TransformPoint(Vector3.back) + new Vector3(0f, 0.3f, 0f);
        credits.transform.rotation = outerExit.transform.rotation * Quaternion.Euler(0f, -90f, 0f);

        creditsCameraBlend.from = levelCamera;

        // Reparenting under an object from the credits scene moves the train into that scene, so
        // it survives the level scene being unloaded at the end. The spline's own locomotive is
        // hidden and replaced.
        train.locomotive.transform.parent = moveTrainAlongSpline.locomotive.transform.parent;
        moveTrainAlongSpline.locomotive.gameObject.SetActive(false);
        moveTrainAlongSpline.locomotive = train.locomotive;
        credits.locomotive = train.locomotive;

        // The spline and credits carriage lists must have at least train.carriages.Count entries,
        // or the indexing throws.
        for(int i = 0; i < train.carriages.Count; i++) {
            train.carriages[i].transform.parent = moveTrainAlongSpline.carriages[i].transform.parent;
            moveTrainAlongSpline.carriages[i].gameObject.SetActive(false);
            moveTrainAlongSpline.carriages[i] = train.carriages[i];

            credits.carriages[i] = train.carriages[i];
        }

        // A static one-shot flag: it is cleared before SetupWarp runs, so the warp happens only
        // once.
        if(Credits.warp) {
            Credits.warp = false;
            credits.SetupWarp();
        }

        outerExit.Open(1f);

        int childIndex = 0;

        // Hide all curves immediately

        while(childIndex < creditsCurve.transform.childCount) {
            creditsCurve.transform.GetChild(childIndex++).gameObject.SetActive(false);
        }

        // Show the curves again one by one

        StartCoroutine(ShowChildren(creditsCurve.transform));

        credits.buttons.alpha = 0f;
        credits.buttons.interactable = false;

        float t = 0f;

        float elapsed = 0f;

        while(elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            t = elapsed / duration;

            // Over 5 seconds, size and position blend in during the first half (t/0.5 clamped),
            // and rotation takes the full 5 seconds. Level buttons fade out by t=0.2, which is one
            // second.
            creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = Mathf.Clamp01(Easing.Cubic.InOut(t / 0.5f));
            creditsCameraBlend.rotationBlend = Mathf.Clamp01(Easing.Quadratic.InOut(t));

            gameUI.buttons.alpha = Mathf.Clamp01(1f - t * 5f);

            yield return null;
        }

        creditsCameraBlend.sizeBlend = creditsCameraBlend.positionBlend = creditsCameraBlend.rotationBlend = 1f;

        creditsCameraOffset.transform.localPosition = new Vector3(0f, 0f, -10f);

        // WaitForSeconds runs on scaled time, unlike the unscaled loops around it. Including the 5
        // s blend and the 1 s fade, the transition lasts about 15.75 s plus load time, and
        // requests made meanwhile are queued.
        yield return new WaitForSeconds(9.75f);

        duration = 1f;
        elapsed = 0f;

        credits.buttons.interactable = true;

        while(elapsed < duration) {
            elapsed += Time.unscaledDeltaTime;
            t = elapsed / duration;

            credits.buttons.alpha = t;

            yield return null;
        }

        credits.buttons.alpha = 1f;

        yield return SceneManager.UnloadSceneAsync(loadedScene);

        loadedScene = scene;

        TransitionFinished();
    }

    /// <summary>
    /// The reverse of LevelSelectToCreditsTransition. Menu music fades in while credits music fades
    /// out, the credits camera target rises 10 units, and the level select container slides down
    /// from half a screen above. Credits alpha drops over the first quarter and level select alpha
    /// rises over the last quarter.
    /// </summary>
    IEnumerator CreditsToLevelSelectTransition () {
        const string scene = scene_LevelSelect;
        const float overallDuration = 2f;

        Credits credits = FindObjectOfType<Credits>();

        GameObject creditsCamera = GameObject.Find("Credits Camera");
        MoveTrainAlongSpline moveTrainAlongSpline = FindObjectOfType<MoveTrainAlongSpline>();

        yield return StartCoroutine(PreloadScene(scene, true));

        GameObject levelSelectCamera = GameObject.Find("Level Select Camera");
        LevelSelect levelSelect = FindObjectOfType<LevelSelect>();

        levelSelectCamera.SetActive(false);

        levelSelect.scrollRect.enabled = false;
        levelSelect.group.alpha = 0f;
        levelSelect.ui.buttons.alpha = 0f;
        // Buttons and scrolling stay off until the slide ends, then are re-enabled together.
        levelSelect.ui.buttons.interactable = false;

        yield return null; // allow layout fitters to layout contents

        sounds.Loop(sounds.music_menu, music.menu.audio, true);
        music.FadeIn(music.menu, sounds.creditsToLevelSelectFadeDuration);
        music.FadeOut(music.credits, sounds.creditsToLevelSelectFadeDuration);

        Vector3 initialCameraTargetOffset = moveTrainAlongSpline.cameraTargetOffset;
        Vector3 finalCameraTargetOffset = initialCameraTargetOffset + new Vector3(0f, 10f, 0f);
        Vector2 finalContainerPosition = levelSelect.container.anchoredPosition;
        Vector2 initialContainerPosition = finalContainerPosition + new Vector2(0f, Screen.height * 0.5f);

        float elapsed = 0f;

        while(elapsed < overallDuration) {
            elapsed += transitionDeltaTime;

            float t = Easing.Cubic.InOut(elapsed / overallDuration);

            levelSelect.group.alpha = Mathf.Clamp01(t * 4f - 3f);
            levelSelect.ui.buttons.alpha = Mathf.Clamp01(t * 4f - 3f);

            credits.buttons.alpha = Mathf.Clamp01(1f - t * 4f);
            credits.text.alpha = Mathf.Clamp01(1f - t * 4f);

            moveTrainAlongSpline.cameraTargetOffset = Vector3.Lerp(initialCameraTargetOffset, finalCameraTargetOffset, t);

            levelSelect.container.anchoredPosition = Vector2.Lerp(initialContainerPosition, finalContainerPosition, t);

            yield return null;
        }

        levelSelect.group.alpha = 1f;
        levelSelect.ui.buttons.alpha = 1f;
        levelSelect.ui.buttons.interactable = true;
        levelSelect.container.anchoredPosition = finalContainerPosition;

        creditsCamera.SetActive(false);
        levelSelectCamera.SetActive(true);

        levelSelect.scrollRect.enabled = true;

        yield return SceneManager.UnloadSceneAsync(loadedScene);

        loadedScene = scene;

        TransitionFinished();
    }

    /// <summary>
    /// Walks from the locomotive's cell along its direction for up to 10 cells and returns the
    /// first door of type OuterExit. For example, a locomotive at (3,4) facing (1,0) checks (4,4)
    /// through (13,4). Returns null when no such door is found.
    /// </summary>
    Door FindOuterExit(Level level, Locomotive locomotive) {
        Vector2i position = locomotive.position;
        Vector2i direction = locomotive.direction;

        for(int i = 0; i < 10; i++) {
            position += direction;

            Door outerExit = level.GetPieceAt<Door>(position);

            if(outerExit && outerExit.Type == DoorType.OuterExit) {
                return outerExit;
            }
        }

        return null;
    }

    /// <summary>
    /// Aims for one child every 0.025 s of scaled time. spent counts the budgeted time and elapsed
    /// the real time, and the loop yields only while elapsed ≤ spent. With 0.1 s frames, about four
    /// children are switched on per frame.
    /// </summary>
    IEnumerator ShowChildren (Transform parent) {
        float interval = 0.025f;

        float elapsed = 0f;
        float spent = 0f;

        int childIndex = 0;

        // Show all curves, one per interval

        while(childIndex < parent.childCount) {
            parent.GetChild(childIndex++).gameObject.SetActive(true);

            spent += interval;

            if(elapsed <= spent) {
                elapsed += Time.deltaTime;

                yield return null;
            }
        }
    }

    /// <summary>
    /// Writes the cached _alpha ID on the track curve material and on every beam material in one
    /// step.
    /// </summary>
    void SetMaterialsAlpha (float alpha) {
        trackCurveMaterial.SetFloat(ALPHA, alpha);

        foreach(Material material in beamMaterials) {
            material.SetFloat(ALPHA, alpha);
        }
    }

    /// <summary>
    /// Eases the camera toward its final framing as t goes from 0 to 1. Pitch scales to angles.x,
    /// vertical centre rises from -2× screen height to 0 with the offset's weight falling to 0, and
    /// zoom goes from 1.25 to 1. For example, at t=0.5 zoom is 1.125.
    /// </summary>
    void UpdateIntroCamera (AutoSizeCamera autoSize, Vector3 angles, float t) {
        autoSize.transform.localRotation = Quaternion.Euler(angles.x * t, angles.y, angles.z);
        autoSize.center = new Vector2(0f, Screen.height * (t - 1f) * 2f) - autoSize.Offset * (1f - t);
        autoSize.zoom = 1.25f - 0.25f * t;
    }

    void OnApplicationPause (bool pause) {
    }

    /// <summary>
    /// The sign-in result is saved to config.ShouldLogIn. Because Start checks that flag on
    /// Android, a failed sign-in stops later automatic attempts there.
    /// </summary>
    void OnAuthenticate (bool success) {
        config.ShouldLogIn = success;
        config.Save();
    }
}
