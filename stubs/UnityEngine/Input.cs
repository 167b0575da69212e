// Stand-in for UnityEngine.Input and the IMGUI key events: the held, pressed and released state of keys,
// virtual buttons, axes, mouse buttons and touches, fed by the example (or a test) between frames and applied
// at the start of the next frame, as the player reads its devices once a frame.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public enum KeyCode {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, PageUp = 280, PageDown = 281,
        RightShift = 303, LeftShift = 304,
        JoystickButton0 = 330, JoystickButton1, JoystickButton2, JoystickButton3
    }

    public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }

    public struct Touch {
        public int fingerId;
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
    }

    public enum EventType { KeyDown = 4, KeyUp = 5 }

    public class Event {
        public EventType type;
        public KeyCode keyCode;

        public static Event current { get; internal set; }
    }

    public static class Input {
        class State {
            public readonly HashSet<string> held = new HashSet<string>();
            public readonly HashSet<string> down = new HashSet<string>();
            public readonly HashSet<string> up = new HashSet<string>();
        }

        static State state = new State();
        static Dictionary<string, float> axes = new Dictionary<string, float>();
        static List<KeyValuePair<string, bool>> queued = new List<KeyValuePair<string, bool>>();
        static List<Event> events = new List<Event>();
        static List<Event> frameEvents = new List<Event>();
        static Touch[] currentTouches = new Touch[0];

        public static Vector3 mousePosition { get; set; }

        public static Vector2 mouseScrollDelta { get; set; }

        public static bool mousePresent { get; set; } = true;

        public static bool multiTouchEnabled { get; set; } = true;

        public static Touch[] touches { get { return (Touch[]) currentTouches.Clone(); } set { currentTouches = value ?? new Touch[0]; } }

        public static int touchCount { get { return currentTouches.Length; } }

        public static Touch GetTouch (int index) { return currentTouches[index]; }

        internal static void Reset () {
            state = new State();
            axes = new Dictionary<string, float>();
            queued.Clear();
            events.Clear();
            frameEvents.Clear();
            currentTouches = new Touch[0];
            mousePosition = Vector3.zero;
            mouseScrollDelta = Vector2.zero;
        }

        // The feed: each change is applied at the start of the next frame.
        public static void SetKey (KeyCode key, bool pressed) {
            Queue("key:" + key, pressed);
            events.Add(new Event { type = pressed ? EventType.KeyDown : EventType.KeyUp, keyCode = key });
        }

        public static void SetButton (string buttonName, bool pressed) { Queue("button:" + buttonName, pressed); }

        public static void SetMouseButton (int button, bool pressed) { Queue("mouse:" + button, pressed); }

        // An axis held away from zero also holds the virtual button of the same name, as the Input Manager's axes do.
        public static void SetAxis (string axisName, float value) {
            axes[axisName] = value;
            Queue("button:" + axisName, value != 0f);
        }

        static void Queue (string name, bool pressed) { queued.Add(new KeyValuePair<string, bool>(name, pressed)); }

        internal static void BeginFrame () {
            foreach(KeyValuePair<string, bool> change in queued) {
                if(change.Value && state.held.Add(change.Key)) {
                    state.down.Add(change.Key);
                }
                else if(!change.Value && state.held.Remove(change.Key)) {
                    state.up.Add(change.Key);
                }
            }
            queued.Clear();
            frameEvents = events;
            events = new List<Event>();
        }

        internal static List<Event> TakeEvents () { return frameEvents; }

        internal static void EndFrame () {
            state.down.Clear();
            state.up.Clear();
            frameEvents = new List<Event>();
        }

        public static bool GetKey (KeyCode key) { return state.held.Contains("key:" + key); }

        public static bool GetKeyDown (KeyCode key) { return state.down.Contains("key:" + key); }

        public static bool GetKeyUp (KeyCode key) { return state.up.Contains("key:" + key); }

        /// <summary>
        /// A button name that was never fed in gives false here. Unity throws an ArgumentException
        /// for a virtual button that is not set up in the Input Manager.
        /// </summary>
        public static bool GetButton (string buttonName) { return state.held.Contains("button:" + buttonName); }

        public static bool GetButtonDown (string buttonName) { return state.down.Contains("button:" + buttonName); }

        public static bool GetButtonUp (string buttonName) { return state.up.Contains("button:" + buttonName); }

        /// <summary>
        /// The fed value is returned at once, and an unknown name gives 0. Unity smooths
        /// keyboard-driven axes over time and throws for an axis that is not set up in the Input
        /// Manager.
        /// </summary>
        public static float GetAxis (string axisName) { return axes.TryGetValue(axisName, out float value) ? value : 0f; }

        // The first touch also works mouse button 0, as the player simulates the mouse with touches.
        static bool FirstTouch (int button, Func<TouchPhase, bool> phase) { return button == 0 && currentTouches.Length > 0 && phase(currentTouches[0].phase); }

        public static bool GetMouseButton (int button) { return state.held.Contains("mouse:" + button) || FirstTouch(button, p => p != TouchPhase.Ended && p != TouchPhase.Canceled); }

        public static bool GetMouseButtonDown (int button) { return state.down.Contains("mouse:" + button) || FirstTouch(button, p => p == TouchPhase.Began); }

        public static bool GetMouseButtonUp (int button) { return state.up.Contains("mouse:" + button) || FirstTouch(button, p => p == TouchPhase.Ended || p == TouchPhase.Canceled); }
    }
}
