/*
 * Gamepad camera controls with an on-screen settings panel whose values persist to a file under
 * persistentDataPath. Awake loads the saved State, or defaults if none, into the widgets;
 * listeners are added only in OnEnable, so filling the widgets triggers no saves. Level enter and
 * exit events bind and clear the level's camera, game and level. Update handles the gamepad
 * buttons and, in custom mode, turns stick and trigger input into smoothed pan and zoom velocities
 * applied to AutoSizeCamera.
 */
using System;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class TrailerCameraControls : MonoBehaviour
{

	private enum TransitionEase
	{
		Linear,
		QuadraticIn,
		QuadraticOut,
		QuadraticInOut,
		CubicIn,
		CubicOut,
		CubicInOut
	}

	[Serializable]
	private class Persistence : FilePersistence<State> {
		public Persistence(string directory, string filename) : base(directory, filename) {
		}
	}

	[Serializable]
	private class State {
		public TransitionEase toggleTransitionEase = TransitionEase.CubicInOut;

		public float toggleTransitionTime = 0.5f;

		public float analogueStickPanSmoothing = 0.5f;
		public float analogueStickPanSpeed = 0.5f;

		public float triggerZoomSmoothing = 0.5f;
		public float triggerZoomSpeed = 0.5f;

		/// <summary>
		/// Maps the stored choice to a DOTween ease used by the toggle transition.
		/// </summary>
		public Ease GetTweenEase() {
			switch (toggleTransitionEase)
			{
			case TransitionEase.Linear: return DG.Tweening.Ease.Linear;

			case TransitionEase.QuadraticIn: return DG.Tweening.Ease.InQuad;
			case TransitionEase.QuadraticOut: return DG.Tweening.Ease.OutQuad;
			case TransitionEase.QuadraticInOut: return DG.Tweening.Ease.InOutQuad;

			case TransitionEase.CubicIn: return DG.Tweening.Ease.InCubic;
			case TransitionEase.CubicOut: return DG.Tweening.Ease.OutCubic;
			case TransitionEase.CubicInOut: return DG.Tweening.Ease.InOutCubic;
			}

			// default is linear
			return DG.Tweening.Ease.Linear;
		}
	}



	public Sounds sounds;
	public GameObject container;

	[Header("Controls")]
	public Dropdown toggleTransitionEase;
	public InputField toggleTransitionTime;

	public Slider analogueStickPanSmoothing;
	public Slider analogueStickPanSpeed;

	public Slider triggerZoomSpeed;
	public Slider triggerZoomSmoothing;

	[Header("Parameters")]
	public float minimumAnalogueStickPanSmoothing;
	public float maximumAnalogueStickPanSmoothing;
	public float minimumAnalogueStickPanSpeed;
	public float maximumAnalogueStickPanSpeed;

	public float minimumTriggerZoomSmoothing;
	public float maximumTriggerZoomSmoothing;
	public float minimumTriggerZoomSpeed;
	public float maximumTriggerZoomSpeed;

	FatController controller;
	AutoSizeCamera autoSize;
	Game game;
	Level level;

	Persistence persistence;
	State state;

	bool customCamera;
	Vector2 customOffset;
	float customScale;

	Vector2 panSpeed;
	float zoomSpeed;

	// Use this for initialization
	void Awake()
	{
		persistence = new Persistence(Application.persistentDataPath, "trailer_camera_controls");
		state = persistence.Load();

		if (state == null) {
			state = new State();
		}

		this.toggleTransitionEase.value = (int) state.toggleTransitionEase;
		this.toggleTransitionTime.text = state.toggleTransitionTime.ToString();

		this.analogueStickPanSmoothing.value = state.analogueStickPanSmoothing;
		this.analogueStickPanSpeed.value = state.analogueStickPanSpeed;

		this.triggerZoomSpeed.value = state.triggerZoomSpeed;
		this.triggerZoomSmoothing.value = state.triggerZoomSmoothing;
	}

	void OnEnable() {
		customCamera = true;
		this.toggleTransitionEase.onValueChanged.AddListener(this.SetToggleTransitionEaseTo);
		this.toggleTransitionTime.onValueChanged.AddListener(this.SetToggleTransitionTimeTo);
		this.analogueStickPanSmoothing.onValueChanged.AddListener(this.SetAnalogueStickPanSmoothingTo);
		this.analogueStickPanSpeed.onValueChanged.AddListener(this.SetAnalogueStickPanSpeedTo);
		this.triggerZoomSpeed.onValueChanged.AddListener(this.SetTriggerZoomSpeedTo);
		this.triggerZoomSmoothing.onValueChanged.AddListener(this.SetTriggerZoomSmoothingTo);
	}

	void OnDisable() {
		this.toggleTransitionEase.onValueChanged.RemoveListener(this.SetToggleTransitionEaseTo);
		this.toggleTransitionTime.onValueChanged.RemoveListener(this.SetToggleTransitionTimeTo);
		this.analogueStickPanSmoothing.onValueChanged.RemoveListener(this.SetAnalogueStickPanSmoothingTo);
		this.analogueStickPanSpeed.onValueChanged.RemoveListener(this.SetAnalogueStickPanSpeedTo);
		this.triggerZoomSpeed.onValueChanged.RemoveListener(this.SetTriggerZoomSpeedTo);
		this.triggerZoomSmoothing.onValueChanged.RemoveListener(this.SetTriggerZoomSmoothingTo);
	}

	void Start()
	{
		controller = FindObjectOfType<FatController>();
		controller.onEnterLevel.AddListener(this.OnEnterLevel);
		controller.onExitLevel.AddListener(this.OnExitLevel);

		// Flips the panel from its scene state when play starts.
		ToggleControls();
	}

	void Update()
	{
		// Button 3 toggles the panel, button 0 switches between custom and optimal framing, and
		// button 2 starts the intro.
		if (Input.GetKeyDown(KeyCode.JoystickButton3)) {
			ToggleControls();
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton0)) {
			ToggleTransition();
		}
		if (Input.GetKeyDown(KeyCode.JoystickButton2)) {
			StartIntro();
		}

		if (customCamera)
		{
			UpdateCameraControls();
		}
	}

	void UpdateCameraControls()
	{
		if (autoSize == null) {
			return;
		}

		// The X axis is negated before scaling.
		var analogueraw = new Vector2(
			TransformAnalogueStickValue(-Input.GetAxis("X axis")),
			TransformAnalogueStickValue(Input.GetAxis("Y axis"))
		);

		// The smoothing factor is scaled by unscaledDeltaTime*60 so it matches the per-frame value
		// at 60 fps. For example, a setting of 0.5 gives 0.25 there. Mathf.Lerp clamps t, so at
		// low frame rates the factor stops at maximumAnalogueStickPanSmoothing.
		panSpeed = Vector2.Lerp(panSpeed, analogueraw, Mathf.Lerp(
			minimumAnalogueStickPanSmoothing,
			maximumAnalogueStickPanSmoothing,
			state.analogueStickPanSmoothing * state.analogueStickPanSmoothing * Time.unscaledDeltaTime * 60));

		// The zoom speed setting is squared and mapped between the minimum and maximum, then
		// multiplied by the negated Zoom axis.
		var zoomraw = Mathf.Lerp(minimumTriggerZoomSpeed, maximumTriggerZoomSpeed, state.triggerZoomSpeed * state.triggerZoomSpeed) * (-Input.GetAxis("Zoom"));

		zoomSpeed = Mathf.Lerp(zoomSpeed, zoomraw, Mathf.Lerp(
			minimumTriggerZoomSmoothing,
			maximumTriggerZoomSmoothing,
			state.triggerZoomSmoothing * state.triggerZoomSmoothing * Time.unscaledDeltaTime * 60));

		autoSize.Offset += panSpeed * Time.unscaledDeltaTime;
		// Zoom scales multiplicatively: a zoomSpeed of 0.5 for 0.1 seconds multiplies Scale by
		// 1.05.
		autoSize.Scale *= 1 + zoomSpeed * Time.unscaledDeltaTime;
	}

	void OnEnterLevel() {
		autoSize = FindObjectOfType<AutoSizeCamera>();
		game = FindObjectOfType<Game>();
		level = FindObjectOfType<Level>();

		// Manual mode hands the camera to these controls. Resetting the velocities keeps motion
		// from the previous level from carrying over.
		autoSize.manual = true;
		customCamera = true;
		panSpeed = Vector2.zero;
		zoomSpeed = 0;
	}

	void OnExitLevel() {
		autoSize = null;
		game = null;
		level = null;
	}

	void ToggleControls() {
		container.SetActive(!container.activeSelf);
	}

	void ToggleTransition() {
		if (autoSize == null) {
			return;
		}
		if (customCamera)
		{
			// Saves the custom framing before tweening to the optimal view, so the next toggle can
			// tween back to it. While customCamera is false, Update stops applying stick and
			// trigger input.
			customOffset = autoSize.Offset;
			customScale = autoSize.Scale;
			autoSize.ResetToOptimalScale(state.toggleTransitionTime, state.GetTweenEase());
			customCamera = false;
		}
		else
		{
			autoSize.ResetToScaleAndOffset(customScale, customOffset, state.toggleTransitionTime, state.GetTweenEase());
			customCamera = true;
		}
	}

	void StartIntro() {
		// Needs a bound level. Starts the game's intro and loops the train sound on each
		// locomotive's audio source.
		if (game == null) {
			return;
		}
		game.StartIntro(3*2+0.5f);
		foreach (var locomotive in level.GetPieces<Locomotive>()) {
			sounds.Loop(sounds.train_going, locomotive.audio, false);
		}
	}

	void Save() {
		persistence.Save(state);
	}

	void SaveAfterDelay() {
		// Debounces saves: each slider change cancels the pending Save and schedules a new one 0.5
		// seconds later, so a drag writes the file once.
		CancelInvoke("Save");
		Invoke("Save", .5f);
	}

	void SetToggleTransitionEaseTo(int value) {
		state.toggleTransitionEase = (TransitionEase) value;
		Save();
	}

	void SetToggleTransitionTimeTo(string value) {
		float time;
		// Text that does not parse keeps the previous time and is not saved.
		if (!float.TryParse(value, out time)) {
			return;
		}
		state.toggleTransitionTime = time;
		Save();
	}

	void SetAnalogueStickPanSmoothingTo(float value) {
		state.analogueStickPanSmoothing = value;
		SaveAfterDelay();
	}
	void SetAnalogueStickPanSpeedTo(float value) {
		state.analogueStickPanSpeed = value;
		SaveAfterDelay();
	}
	void SetTriggerZoomSmoothingTo(float value) {
		state.triggerZoomSmoothing = value;
		SaveAfterDelay();
	}
    void SetTriggerZoomSpeedTo(float value) {
		state.triggerZoomSpeed = value;
		SaveAfterDelay();
	}

	float TransformAnalogueStickValue(float value) {
		// The speed setting is squared before mapping. For example, with a range of 1 to 5 and a
		// setting of 0.5, the multiplier is 2.
		return Mathf.Lerp(minimumAnalogueStickPanSpeed, maximumAnalogueStickPanSpeed, state.analogueStickPanSpeed * state.analogueStickPanSpeed) * value;
	}
}
