/*
 * Runs one level scene: it wires the UI buttons and keyboard input to the simulator, the build
 * tool and the undo history, switches the camera, buttons and music between editing and playing,
 * and records completion in Progress. Awake caches the sibling components and Start finds the
 * shared scene objects. Setup then waits for Progress to finish loading before touching secret
 * markers, drivers and exit tracks. Update polls simulator state each frame to keep the buttons
 * consistent, while the simulator's events and the public Complete methods route level completion
 * to exit-track reveals, credits or level select. Camera scale and offset are swapped between
 * separate edit and play values on each start and stop.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(AudioSource))]
[RequireComponent(typeof(Build))]
[RequireComponent(typeof(Level))]
[RequireComponent(typeof(Simulator))]
public class Game : MonoBehaviour
{
    /// <summary>
    /// Six hundred seconds of unscaled time; Update acts on it once, on the frame where timeElapsed
    /// crosses it.
    /// </summary>
    private const float LEVEL_SELECT_TIME = 10.0f * 60.0f;

    public LevelDatabase levels;
    public Sounds sounds;
    public float minimumFastForwardDuration = 1.0f;
    public bool hidePlayUntilConnected = false;
    public Vector3 editCameraRotation = Vector3.zero;
    public Vector3 playCameraRotation = Vector3.zero;
    public float editMinimumOptimalScaleMultiplier;
    public float playMinimumOptimalScaleMultiplier;

    /// <summary>
    /// Rotations as configured for left-slanted levels; AutoFlipCameraRotation mirrors the Y angle
    /// for any other slant.
    /// </summary>
    public Vector3 EditCameraRotation
    {
        get { return AutoFlipCameraRotation(editCameraRotation); }
    }

    public Vector3 PlayCameraRotation
    {
        get { return AutoFlipCameraRotation(playCameraRotation); }
    }

    private AudioSource audio;
    private Level level;
    private Build build;
    private Simulator simulator;
    private bool interactable;
    private bool quitting;
    private bool levelNameShown;
    private bool showCredits;
    /// <summary>
    /// Position of this scene in the level database, or -1 when the scene name isn't found there;
    /// -1 skips the level name, the pack colour and the secret marker setup.
    /// </summary>
    private int index;
    private AutoSizeCamera autoSize;
    private ColorLevelPack colorLevelPack;
    private FatController controller;
    private Music music;
    private Progress progress;
    private LevelUI ui;
    /// <summary>
    /// Inner entry and exit door positions, filled in only when hidePlayUntilConnected is set, and
    /// used as the two ends of the path check.
    /// </summary>
    private Vector2i entry;
    private Vector2i exit;
    /// <summary>
    /// Camera scale and offset saved for each mode, so that switching between edit and play returns
    /// each view to where the player last left it.
    /// </summary>
    private float editCameraScale;
    private Vector2 editCameraOffset;
    /// <summary>
    /// True until the first successful start, which derives the play camera scale instead of
    /// restoring a saved one.
    /// </summary>
    private bool firstPlay;
    private float playCameraScale;
    private Vector2 playCameraOffset;
    /// <summary>
    /// Seconds of unscaled time since Awake, so Time.timeScale changes do not affect it.
    /// </summary>
    private float timeElapsed;
    private IEnumerator stopFastForwardingTransition;
    private SecretSolutionMarker secretSolutionMarker;

    private void Awake()
    {
        autoSize = FindObjectOfType<AutoSizeCamera>();
        audio = GetComponent<AudioSource>();
        build = GetComponent<Build>();
        level = GetComponent<Level>();
        simulator = GetComponent<Simulator>();
        ui = FindObjectOfType<LevelUI>();
        firstPlay = true;
        interactable = true;
        quitting = false;
        levelNameShown = true;
        timeElapsed = 0.0f;
        // The camera begins in the edit view; StartSimulator and StopSimulator rotate it between
        // the two views.
        autoSize.transform.eulerAngles = EditCameraRotation;
        autoSize.minimumOptimalScaleMultiplier = editMinimumOptimalScaleMultiplier;

        // Every SecretObstacle under the level starts inactive.
        foreach (SecretObstacle secretObstacle in level.GetComponentsInChildren<SecretObstacle>()) {
            secretObstacle.gameObject.SetActive(false);
        }

        index = levels.GetIndexByFilename(gameObject.scene.name);
    }

    private void Start()
    {
        if (!simulator.CanATrainMove()) {
            ui.startSimulation.gameObject.SetActive(false);
        }

        colorLevelPack = FindObjectOfType<ColorLevelPack>();
        controller = FindObjectOfType<FatController>();
        music = FindObjectOfType<Music>();
        progress = FindObjectOfType<Progress>();

        if (index != -1) {
            LevelMetadata metadata = levels.Metadata[index];
            LevelPack pack = levels.Packs[metadata.pack];
            ui.levelName.text = string.Format("{0} {1}", pack.name, metadata.label);
            LevelPackColor color = levels.GetColor(index, true);
            colorLevelPack.Texture = color.texture;
        }

        // Entry and exit must be found before AutoShowPlayButton runs, because
        // ShouldShowPlayButton searches for a path between them.
        if (hidePlayUntilConnected) {
            foreach (Door door in level.GetPieces<Door>()) {
                if (door.Type == DoorType.InnerEntry) {
                    entry = door.position;
                }
                else if (door.Type == DoorType.InnerExit) {
                    exit = door.position;
                }
            }
        }

        foreach (Door door in level.GetPieces<Door>()) {
            door.ShowRedLights();
        }

        AutoShowPlayButton();

        // Setup reads saved progress, so it runs now if loading is done, or else from a coroutine
        // that polls once per frame.
        if (progress.Loaded) {
            Setup();
        }
        else {
            StartCoroutine(SetupWhenReady());
        }
    }

    private IEnumerator SetupWhenReady()
    {
        while (!progress.Loaded) {
            yield return null;
        }

        Setup();
    }

    private void Setup()
    {
        SetupSecretSolutionMarker();
        HideDriverIfSecretsCompleted();
        HideUncompletedExitTracks();
    }

    private void OnEnable()
    {
        // Every listener added here is removed in OnDisable, so enabling the component again does
        // not register the handlers twice.
        ui.fastForwardSimulation.onClick.AddListener(StartFastForwardingSimulator);
        ui.resumeSimulation.onClick.AddListener(StopFastForwardingSimulator);
        ui.startSimulation.onClick.AddListener(StartSimulator);
        ui.stopSimulation.onClick.AddListener(StopSimulator);
        ui.undo.onClick.AddListener(Undo);
        ui.resetLevel.onClick.AddListener(ResetLevel);
        ui.returnToLevelSelect.onClick.AddListener(ReturnToLevelSelect);

        simulator.onComplete.AddListener(OnSimulationComplete);
        simulator.onPassengerAlighted.AddListener(OnPassengerAlighted);
    }

    private void OnDisable()
    {
        ui.fastForwardSimulation.onClick.RemoveListener(StartFastForwardingSimulator);
        ui.resumeSimulation.onClick.RemoveListener(StopFastForwardingSimulator);
        ui.startSimulation.onClick.RemoveListener(StartSimulator);
        ui.stopSimulation.onClick.RemoveListener(StopSimulator);
        ui.undo.onClick.RemoveListener(Undo);
        ui.resetLevel.onClick.RemoveListener(ResetLevel);
        ui.returnToLevelSelect.onClick.RemoveListener(ReturnToLevelSelect);

        simulator.onComplete.RemoveListener(OnSimulationComplete);
        simulator.onPassengerAlighted.RemoveListener(OnPassengerAlighted);
    }

    private void OnApplicationQuit()
    {
        quitting = true;
    }

    /// <summary>
    /// Writes only when the value changes, so the selection calls run once per transition rather
    /// than every frame. On enabling, the object is selected and the selection is then cleared,
    /// leaving no object selected in the event system.
    /// </summary>
    private void UpdateInteractable(Selectable selectable, bool interactable)
    {
        if (interactable != selectable.interactable) {
            selectable.interactable = interactable;

            if (interactable) {
                EventSystem.current.SetSelectedGameObject(selectable.gameObject);
                EventSystem.current.SetSelectedGameObject(null);
            }
        }
    }

    private void Update()
    {
        // While editing and not in the middle of a build, the Play button follows
        // ShouldShowPlayButton every frame.
        if (!ui.stopSimulation.IsActive() && !build.Building) {
            AutoShowPlayButton();
        }

        UpdateInteractable(ui.undo, level.CanUndo());
        UpdateInteractable(ui.resetLevel, level.CanResetChanges());

        // A scale above 1 fades the level name out, and 1 or below fades it back in; the flag
        // keeps each half-second fade from restarting every frame.
        if (autoSize.Scale > 1.0f) {
            if (levelNameShown) {
                ui.levelName.CrossFadeAlpha(0.0f, 0.5f, true);
                levelNameShown = false;
            }
        }
        else {
            if (!levelNameShown) {
                ui.levelName.CrossFadeAlpha(1.0f, 0.5f, true);
                levelNameShown = true;
            }
        }

        // A finished or failed run hides both speed buttons; hiding Resume also clears
        // FastForward, since Resume shows only while fast-forward is on.
        if (simulator.Complete || simulator.Failed) {
            if (ui.fastForwardSimulation.gameObject.activeSelf) {
                ui.fastForwardSimulation.gameObject.SetActive(false);
            }

            if (ui.resumeSimulation.gameObject.activeSelf) {
                ui.resumeSimulation.gameObject.SetActive(false);
                simulator.FastForward = false;
            }
        }

        if (simulator.Complete && ui.stopSimulation.gameObject.activeSelf) {
            ui.stopSimulation.gameObject.SetActive(false);
        }

        // After a failure, Reset is offered and the Stop button pulses until Progress records an
        // edit press; that check waits for Progress to be loaded.
        if (simulator.Failed) {
            if (!ui.resetLevel.gameObject.activeSelf) {
                ui.resetLevel.gameObject.SetActive(true);
            }

            if (progress.Loaded) {
                ui.stopSimulation.animator.SetBool("Pulsing", !progress.HasPressedEditButton());
            }
        }

        if (ui.resetLevel.animator.isActiveAndEnabled && progress.HasPressedResetButton() && ui.resetLevel.animator.GetBool("Pulsing")) {
            ui.resetLevel.animator.SetBool("Pulsing", false);
        }

        if (interactable) {
            // True on exactly one frame: the one whose delta carries timeElapsed from below 600 to
            // 600 or more.
            if (timeElapsed < LEVEL_SELECT_TIME && timeElapsed + Time.unscaledDeltaTime >= LEVEL_SELECT_TIME) {
                int completedPack = -1;
                bool anyIncompleteInCompletePack = false;

                // Scans the completed levels and notes their pack; a second distinct pack sets
                // anyIncompleteInCompletePack and ends the scan. If every completed level shares
                // one pack, or none is completed, LevelSelect is called and saved. Example:
                // completed levels in packs 0, 0, 1 set the flag at the third level and skip the
                // call.
                for (int i = 0; i < levels.Metadata.Count; ++i) {
                    if (progress.IsCompleted(i)) {
                        LevelMetadata metadata = levels.Metadata[i];

                        if (metadata.pack != completedPack) {
                            if (completedPack == -1) {
                                completedPack = metadata.pack;
                            }
                            else {
                                anyIncompleteInCompletePack = true;
                                break;
                            }
                        }
                    }
                }

                if (!anyIncompleteInCompletePack) {
                    progress.LevelSelect();
                    progress.Save();
                }
            }
        }

        timeElapsed += Time.unscaledDeltaTime;

        HandleInput();
    }

    private void HandleInput()
    {
        if (interactable) {
            if (Input.GetKeyUp(KeyCode.H)) {
                // Toggles the button alpha between 0 and 1; a value part way, such as 0.3, becomes
                // 0.7.
                ui.buttons.alpha = 1.0f - ui.buttons.alpha;
            }

            // The Fast Forward key presses whichever of the two speed buttons is showing.
            if (Input.GetButtonDown("Fast Forward")) {
                if (ui.fastForwardSimulation.gameObject.activeSelf) {
                    StartFastForwardingSimulator();
                }
                else if (ui.resumeSimulation.gameObject.activeSelf) {
                    StopFastForwardingSimulator();
                }
            }

            if (ui.startSimulation.gameObject.activeSelf && Input.GetButtonDown("Play")) {
                StartSimulator();
            }
            else if (ui.stopSimulation.gameObject.activeSelf && Input.GetButtonDown("Edit")) {
                StopSimulator();
            }

            // An Undo press in the same frame as a handled Reset is ignored; otherwise the
            // coroutine keeps repeating while the button is held.
            if (ui.resetLevel.gameObject.activeSelf && Input.GetButtonDown("Reset")) {
                ResetLevel();
            }
            else if (Input.GetButtonDown("Undo")) {
                // Started by name, and a new copy starts on each press.
                StartCoroutine("UndoRedoUntilButtonReleased");
            }

            // Cancel first leaves a running simulation; only when Stop isn't showing does it
            // return to level select, and then only if that button accepts input.
            if (ui.stopSimulation.gameObject.activeSelf && Input.GetButtonDown("Cancel")) {
                StopSimulator();
            }
            else if (ui.returnToLevelSelect.gameObject.activeSelf && ui.returnToLevelSelect.IsInteractable() && Input.GetButtonDown("Cancel")) {
                ReturnToLevelSelect();
            }
        }
    }

    private void AutoShowPlayButton()
    {
        bool shouldShowPlayButton = ShouldShowPlayButton();
        ui.startSimulation.gameObject.SetActive(shouldShowPlayButton);

        // Only levels that hide Play until connected make it pulse once shown; this method never
        // turns the pulse off.
        if (shouldShowPlayButton && hidePlayUntilConnected && ui.startSimulation.animator.isActiveAndEnabled) {
            ui.startSimulation.animator.SetBool("Pulsing", true);
        }
    }

    private bool ShouldShowPlayButton()
    {
        if (hidePlayUntilConnected) {
            // Path search from the inner entry to the inner exit with a limit argument of 1000; a
            // null result keeps Play hidden.
            IEnumerable<Vector2i> path = level.FindPath(entry, exit, 1000);

            if (path == null) {
                return false;
            }
        }

        return simulator.CanATrainMove();
    }

    /// <summary>
    /// For each outer exit door whose primary or secondary goal is not yet completed, hides the
    /// drawn track leading out: the ExitTrack half piece on the door tile, the renderer of the
    /// Track one tile beyond along door.direction, and every child of the TrackCurve reached
    /// through that track's other connection. When there is no Track beyond, the curve is looked up
    /// on that neighbouring tile itself.
    /// </summary>
    private void HideUncompletedExitTracks()
    {
        foreach (Door door in level.GetPieces<Door>()) {
            if (door.Type == DoorType.OuterExit) {
                if (door.exitType == DoorExitType.Primary && progress.IsCompleted(index)) {
                    continue;
                }

                if (door.exitType == DoorExitType.Secondary && progress.IsSecondaryCompleted(index)) {
                    continue;
                }

                ExitTrack exitTrack = level.GetPieceAt<ExitTrack>(door.position);

                if (exitTrack) {
                    exitTrack.halfTrack.SetActive(false);
                }

                Vector2i position = door.position + door.direction;
                Track track = level.GetPieceAt<Track>(position);

                if (track) {
                    Renderer renderer = track.GetComponentInChildren<Renderer>();
                    renderer.enabled = false;
                    // Follows the track from the side facing the door to its other end. Example: a
                    // door at (3,0) facing (1,0) finds the track at (4,0) entered from (-1,0); if
                    // its other connection is (0,1), the curve is sought at (4,1).
                    position += track.GetOtherConnection(-door.direction);
                }

                TrackCurve c = level.GetPieceAt<TrackCurve>(position);

                if (c) {
                    for (int i = 0; i < c.transform.childCount; ++i) {
                        c.transform.GetChild(i).gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reverses HideUncompletedExitTracks for doors of the given exit type, walking the same tiles,
    /// but ShowExitTrack reveals the curve's children gradually.
    /// </summary>
    private void ShowExitTracks(DoorExitType exitType)
    {
        foreach (Door door in level.GetPieces<Door>()) {
            if (door.Type == DoorType.OuterExit && door.exitType == exitType) {
                ExitTrack exitTrack = level.GetPieceAt<ExitTrack>(door.position);

                if (exitTrack) {
                    exitTrack.halfTrack.SetActive(true);
                }

                Vector2i position = door.position + door.direction;
                Track track = level.GetPieceAt<Track>(position);

                if (track) {
                    Renderer renderer = track.GetComponentInChildren<Renderer>();
                    renderer.enabled = true;
                    position += track.GetOtherConnection(-door.direction);
                }

                TrackCurve c = level.GetPieceAt<TrackCurve>(position);

                if (c) {
                    StartCoroutine(ShowExitTrack(c));
                }
            }
        }
    }

    /// <summary>
    /// Activates the curve's children one by one, aiming at one per 0.025 seconds: spent is the
    /// time budget so far and elapsed is the frame time consumed. A frame is yielded only while
    /// elapsed has not passed spent. At 0.05 seconds per frame about two children appear per frame;
    /// at high frame rates one appears per frame.
    /// </summary>
    private IEnumerator ShowExitTrack(TrackCurve curve)
    {
        float interval = 0.025f;
        float elapsed = 0.0f;
        float spent = 0.0f;

        for (int i = 0; i < curve.transform.childCount; ++i) {
            curve.transform.GetChild(i).gameObject.SetActive(true);
            spent += interval;

            if (elapsed <= spent) {
                elapsed += Time.deltaTime;
                yield return null;
            }
        }
    }

    public void Complete()
    {
        string solution = level.GetSolution();

        // Nothing happens unless Progress.Complete returns true; the final level goes to credits,
        // while other levels reveal their primary exit track.
        if (progress.Complete(index, solution)) {
            if (index == levels.Final) {
                GoingToShowCredits();
            } else {
                ShowExitTracks(DoorExitType.Primary);
            }
        }
    }

    public void SecondaryComplete()
    {
        string solution = level.GetSolution();

        // Same flow as Complete, for the secondary exit.
        if (progress.SecondaryComplete(index, solution)) {
            if (index == levels.Final) {
                GoingToShowCredits();
            } else {
                ShowExitTracks(DoorExitType.Secondary);
            }
        }
    }

    /// <summary>
    /// Sets showCredits before Exit so that Exit routes to credits. Records the first three
    /// carriage slots of the first train: with two carriages, the second slimy, the list is Shown,
    /// ShownAndSlimed, Hidden. Nothing is recorded when there are no trains.
    /// </summary>
    public void GoingToShowCredits()
    {
        showCredits = true;
        simulator.GoingToShowCredits();

        if (simulator.Trains.Count > 0) {
            Train train = simulator.Trains[0];
            var carriages = new List<GameState.FinalTrainCarriageState>();

            for (int i = 0; i < 3; ++i) {
                if (i < train.carriages.Count) {
                    carriages.Add(train.carriages[i].Slimy ? GameState.FinalTrainCarriageState.ShownAndSlimed : GameState.FinalTrainCarriageState.Shown);
                }
                else {
                    carriages.Add(GameState.FinalTrainCarriageState.Hidden);
                }
            }

            progress.SetFinalTrain(carriages);
            progress.Save();
        }

        Exit();
    }

    public void SecretComplete()
    {
        progress.SecretComplete(index);
    }

    public void Exit()
    {
        // Does nothing while the controller is transitioning, so a call made during a transition
        // is dropped.
        if (!controller.Transitioning) {
            if (showCredits) {
                ShowCredits();
            } else {
                ShowLevelSelect();
            }
        }
    }

    public void StartFastForwardingSimulator()
    {
        // Each button handler here returns early while two or more touches are down.
        if (Input.touchCount >= 2) {
            return;
        }

        simulator.FastForward = true;
        ui.fastForwardSimulation.gameObject.SetActive(false);
        ui.resumeSimulation.gameObject.SetActive(true);
        sounds.Play(sounds.menu_fastforward, audio);
    }

    public void StopFastForwardingSimulator()
    {
        if (Input.touchCount >= 2) {
            return;
        }

        simulator.FastForward = false;
        ui.fastForwardSimulation.gameObject.SetActive(true);
        ui.resumeSimulation.gameObject.SetActive(false);
        sounds.Play(sounds.menu_resume, audio);
    }

    public void StartSimulator()
    {
        if (Input.touchCount >= 2) {
            return;
        }

        // The UI changes only if the simulator accepts the start; building is disabled and the
        // edit camera view is saved before the camera moves to the play view.
        if (simulator.StartSimulation()) {
            build.enabled = false;
            build.HideActiveTileIndicator();
            ui.fastForwardSimulation.gameObject.SetActive(true);
            ui.startSimulation.gameObject.SetActive(false);
            ui.stopSimulation.gameObject.SetActive(true);
            ui.resetLevel.gameObject.SetActive(false);

            // On mobile the undo button stays visible while playing; Undo itself refuses to act
            // while the simulator runs.
            if (!Application.isMobilePlatform) {
                ui.undo.gameObject.SetActive(false);
            }

            sounds.Play(sounds.menu_start, audio);

            editCameraOffset = autoSize.Offset;
            editCameraScale = autoSize.Scale;

            if (firstPlay) {
                firstPlay = false;
                // The first play derives the scale from the optimal one: OptimalScale 2 with
                // editMinimumOptimalScaleMultiplier 0.5 gives 4. Later plays reuse the scale and
                // offset that StopSimulator saved.
                playCameraScale = autoSize.OptimalScale / editMinimumOptimalScaleMultiplier;
                playCameraOffset = Vector2.zero;
            }

            // With manual camera sizing, scale and offset are left alone, but the rotation below
            // still animates over one second.
            if (!autoSize.manual) {
                autoSize.ResetToScaleAndOffset(playCameraScale, playCameraOffset, 1.0f, Ease.OutCubic);
                autoSize.minimumOptimalScaleMultiplier = playMinimumOptimalScaleMultiplier;
            }

            autoSize.transform.DORotate(PlayCameraRotation, 1.0f).SetEase(Ease.OutCubic);
        }
    }

    public void StopSimulator()
    {
        if (Input.touchCount >= 2) {
            return;
        }

        // Mirrors StartSimulator: it restores building and the edit buttons, saves the play view
        // and returns to the edit camera view.
        if (simulator.StopSimulation()) {
            build.enabled = true;

            if (ui.stopSimulation.animator.isActiveAndEnabled) {
                ui.stopSimulation.animator.SetBool("Pulsing", false);
            }

            ui.resumeSimulation.gameObject.SetActive(false);
            ui.fastForwardSimulation.gameObject.SetActive(false);
            ui.startSimulation.gameObject.SetActive(true);
            ui.stopSimulation.gameObject.SetActive(false);
            ui.resetLevel.gameObject.SetActive(true);

            if (!Application.isMobilePlatform) {
                ui.undo.gameObject.SetActive(true);
            }

            // Reset pulses until the player has pressed it once. The edit press is recorded and
            // saved here, and Update reads it when deciding whether Stop pulses after a failure.
            ui.resetLevel.animator.SetBool("Pulsing", !progress.HasPressedResetButton());
            progress.PressedEditButton();
            progress.Save();

            sounds.Play(sounds.menu_stop, audio);

            playCameraOffset = autoSize.Offset;
            playCameraScale = autoSize.Scale;

            if (!autoSize.manual) {
                autoSize.ResetToScaleAndOffset(editCameraScale, editCameraOffset, 1.0f, Ease.OutCubic);
                autoSize.minimumOptimalScaleMultiplier = editMinimumOptimalScaleMultiplier;
            }

            autoSize.transform.DORotate(EditCameraRotation, 1.0f).SetEase(Ease.OutCubic);
        }
    }

    public void Undo()
    {
        // Refused while the simulator runs or two fingers are down; each undo saves the level
        // straight away.
        if (!simulator.Running && level.CanUndo() && Input.touchCount < 2) {
            level.Undo();
            level.SaveProgress();
            sounds.Play(sounds.menu_undo, audio);
        }
    }

    /// <summary>
    /// Repeats undo, or redo while Shift is held, for as long as the Undo button is held. It stops
    /// once the simulator runs or a finger is down on the build tool. The first action is
    /// immediate; the gaps then shrink by 0.75 each time from 0.18 s (0.135, about 0.101, about
    /// 0.076) down to about one 60 Hz frame. Switching Shift on or off resets the gap to 0.18 s,
    /// and the inner loop can run several actions in one long frame.
    /// </summary>
    private IEnumerator UndoRedoUntilButtonReleased()
    {
        const float initialRepeatTimeStep = 0.18f;
        const float minimumRepeatTimeStep = 0.01667f;
        const float repeatTimeStepMultipler = 0.75f;

        float repeatTimeStep = initialRepeatTimeStep;
        float timeUntilNextRepeat = 0.0f;
        bool shiftHeldPreviously = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

        while (Input.GetButton("Undo") && !simulator.Running && !build.FingerIsDown) {
            while (timeUntilNextRepeat <= 0.0f) {
                bool shiftHeld = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);

                if (shiftHeld) {
                    Redo();
                }
                else {
                    Undo();
                }

                if (shiftHeld != shiftHeldPreviously) {
                    repeatTimeStep = initialRepeatTimeStep;
                    shiftHeldPreviously = shiftHeld;
                }

                timeUntilNextRepeat += repeatTimeStep;
                repeatTimeStep = Mathf.Max(minimumRepeatTimeStep, repeatTimeStep * repeatTimeStepMultipler);
            }

            timeUntilNextRepeat -= Time.unscaledDeltaTime;
            yield return null;
        }
    }

    public void Redo()
    {
        if (!simulator.Running && level.CanRedo() && Input.touchCount < 2) {
            level.Redo();
            level.SaveProgress();
            sounds.Play(sounds.menu_redo, audio);
        }
    }

    public void ResetLevel()
    {
        // A running simulation is stopped first; then the press is recorded, the level is reset
        // and both are saved.
        if (level.CanResetChanges() && Input.touchCount < 2) {
            if (simulator.Running) {
                StopSimulator();
            }

            ui.resetLevel.animator.SetBool("Pulsing", false);
            progress.PressedResetButton();
            progress.Save();
            level.ResetChanges();
            level.SaveProgress();
            sounds.Play(sounds.menu_reset, audio);
        }
    }

    public void ReturnToLevelSelect()
    {
        if (Input.touchCount >= 2) {
            return;
        }

        // While the simulation runs, the first press only returns to editing; a second press
        // leaves for level select.
        if (simulator.Running) {
            StopSimulator();
        }
        else {
            ShowLevelSelect();
            sounds.Play(sounds.menu_levelselect, audio);

            // Stops the simulator's intro music fade if one was started, so it does not run
            // alongside the fades below.
            if (simulator.fadeMusicDuringIntro != null) {
                simulator.StopCoroutine(simulator.fadeMusicDuringIntro);
            }

            // Starts the menu loop and fades it in, fading ambience and overlay out over the same
            // duration.
            sounds.Loop(sounds.music_menu, music.menu.audio, true);
            music.FadeIn(music.menu, sounds.levelToLevelSelectFadeDuration);
            music.FadeOut(music.ambience, sounds.levelToLevelSelectFadeDuration);
            music.FadeOut(music.overlay, sounds.levelToLevelSelectFadeDuration);
        }
    }

    private void ShowLevelSelect()
    {
        // Input is switched off before handing over to the controller, so no button or key acts
        // from then on.
        SetInteractable(false);
        simulator.FastForward = false;

        if (ui.stopSimulation.animator.isActiveAndEnabled) {
            ui.stopSimulation.animator.SetBool("Pulsing", false);
        }

        if (ui.resetLevel.animator.isActiveAndEnabled) {
            ui.resetLevel.animator.SetBool("Pulsing", false);
        }

        controller.ShowLevelSelect();
    }

    private void ShowCredits()
    {
        SetInteractable(false);
        simulator.FastForward = false;
        ui.stopSimulation.animator.SetBool("Pulsing", false);
        ui.resetLevel.animator.SetBool("Pulsing", false);
        controller.ShowCredits();
    }

    /// <summary>
    /// One switch for all player input: this class's key handling and level-select timer, the
    /// camera sizer, building and the button group.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        this.interactable = interactable;
        autoSize.interactable = interactable;
        build.enabled = interactable;
        ui.buttons.interactable = interactable;
    }

    public void StartIntro(float maxLength)
    {
        // Converts a length into a step count at the current optimal scale: maxLength 12 at
        // OptimalScale 2.5 gives 4.8, which rounds to 5.
        simulator.StartIntro(Mathf.RoundToInt(maxLength / autoSize.OptimalScale));
    }

    /// <summary>
    /// Sets the marker's state once progress is loaded. It is hidden and dropped once four
    /// monoliths are done, and raised at once on levels whose secret is completed. On second-stage
    /// levels it stays hidden until two monoliths are done, then peeks once and that showing is
    /// recorded. A null field turns off the marker handling in the simulator callbacks.
    /// </summary>
    private void SetupSecretSolutionMarker()
    {
        if (index == -1) {
            return;
        }

        secretSolutionMarker = GetComponentInChildren<SecretSolutionMarker>();

        if (secretSolutionMarker == null) {
            return;
        }

        if (progress.HasCompletedFinalLevelWithFourMonoliths()) {
            secretSolutionMarker.gameObject.SetActive(false);
            secretSolutionMarker = null;
            return;
        }

        if (progress.IsSecretCompleted(index)) {
            secretSolutionMarker.IntroToRaised();
        }
        else if (levels.SecondStageSecretSolutionLevelIndices.Contains(index)) {
            if (!progress.HasCompletedFinalLevelWithTwoMonoliths()) {
                secretSolutionMarker.gameObject.SetActive(false);
                secretSolutionMarker = null;
            }
            else if (!progress.HasShownSecret(index)) {
                progress.ShowedSecret(index);
                progress.Save();
                secretSolutionMarker.Peek(simulator.stepsPerSecond);
            }
        }
    }

    private void OnSimulationComplete()
    {
        // Counts as a secret completion only when every secret passenger ends on a secret home;
        // the marker is raised only the first time, but SecretComplete runs on each such run.
        if (secretSolutionMarker != null && AllSecretPassengersOnSecretHomes()) {
            if (!secretSolutionMarker.Raised) {
                secretSolutionMarker.Raise(simulator.stepsPerSecond);
                simulator.MonolithIsRising();
            }

            SecretComplete();
        }
    }

    private void OnPassengerAlighted(Passenger passenger, Home home)
    {
        if (secretSolutionMarker != null && !secretSolutionMarker.Raised && passenger.secret && home.secret) {
            secretSolutionMarker.Pulse();
        }
    }

    /// <summary>
    /// Returns false when the level has no secret passengers, so ordinary levels never count;
    /// otherwise each secret passenger must stand on a tile holding a secret Home.
    /// </summary>
    private bool AllSecretPassengersOnSecretHomes()
    {
        bool anySecretPassengers = false;

        foreach (Passenger passenger in level.GetPieces<Passenger>()) {
            if (!passenger.secret) {
                continue;
            }

            anySecretPassengers = true;
            Home home = level.GetPieceAt<Home>(passenger.position);

            if (!home || !home.secret) {
                return false;
            }
        }

        return anySecretPassengers;
    }

    private void HideDriverIfSecretsCompleted()
    {
        // After four monoliths, every locomotive's driver is hidden.
        if (progress.HasCompletedFinalLevelWithFourMonoliths()) {
            foreach (Locomotive locomotive in level.GetPieces<Locomotive>()) {
                locomotive.driver.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// A left slant keeps the configured angles; any other slant negates Y, so (30, 45, 0) becomes
    /// (30, -45, 0).
    /// </summary>
    private Vector3 AutoFlipCameraRotation(Vector3 eulerAngles)
    {
        if (level.slant == Level.LevelSlant.Left) {
            return eulerAngles;
        }

        return new Vector3(eulerAngles.x, -eulerAngles.y, eulerAngles.z);
    }
}
