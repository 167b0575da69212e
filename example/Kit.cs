// Small helpers for building scene objects the way the editor would have laid them out.
using UnityEngine;
using UnityEngine.UI;

namespace Example {
    static class Kit {
        public static GameObject Node (string name, Transform parent = null, Vector3 localPosition = default(Vector3)) {
            GameObject go = new GameObject(name);
            if(parent != null) {
                go.transform.SetParent(parent, false);
            }
            go.transform.localPosition = localPosition;
            return go;
        }

        public static T Add<T> (this GameObject go) where T : Component { return go.AddComponent<T>(); }

        public static Material Material (string name) { return new Material { name = name }; }

        // A blank model: a child with a renderer and its own material.
        public static Renderer Model (Transform parent, string name = "Model") {
            MeshRenderer renderer = Node(name, parent).Add<MeshRenderer>();
            renderer.sharedMaterial = Material(name);
            return renderer;
        }

        // A UI element on the screen-space canvas; rect is in screen pixels, from the bottom left.
        public static RectTransform Ui (string name, Transform parent, Rect rect) {
            GameObject go = new GameObject(name, typeof(RectTransform));
            go.layer = 5;
            RectTransform t = (RectTransform) go.transform;
            if(parent != null) {
                t.SetParent(parent, false);
            }
            t.sizeDelta = rect.size;
            t.position = new Vector3(rect.center.x, rect.center.y, 0f);
            return t;
        }

        public static Rect FullScreen { get { return new Rect(0f, 0f, Screen.width, Screen.height); } }

        public static CanvasGroup Group (string name, Transform parent, Rect rect) {
            return Ui(name, parent, rect).gameObject.Add<CanvasGroup>();
        }

        public static Button Button (string name, Transform parent, Rect rect) {
            RectTransform t = Ui(name, parent, rect);
            t.gameObject.Add<Image>();
            t.gameObject.Add<Animator>();
            return t.gameObject.Add<Button>();
        }

        // A locomotive's driver, who fiddles, stretches or waves every few seconds.
        public static void Driver (Locomotive locomotive) {
            GameObject driver = Node("Driver", locomotive.transform);
            driver.Add<Animator>();
            locomotive.driver = driver.Add<Driver>();
            locomotive.driver.minimumFiddleDelay = locomotive.driver.minimumStretchOrWaveDelay = 2f;
            locomotive.driver.maximumFiddleDelay = locomotive.driver.maximumStretchOrWaveDelay = 5f;
        }

        // A carriage's slime, with its splash and stink lines.
        public static void Slime (Carriage carriage) {
            carriage.slimeRenderer = Model(carriage.transform, "Slime");
            carriage.slimeSplash = Node("Slime Splash", carriage.transform).Add<ParticleSystem>();
            carriage.stinkLines = Node("Stink Lines", carriage.transform).Add<ParticleSystem>();
        }

        // A control with its image, as UI controls are made.
        public static T Control<T> (string name, Transform parent, Rect rect) where T : Component {
            RectTransform t = Ui(name, parent, rect);
            t.gameObject.Add<Image>();
            return t.gameObject.Add<T>();
        }

        public static Text Text (string name, Transform parent, Rect rect, string text = "") {
            Text label = Ui(name, parent, rect).gameObject.Add<Text>();
            label.text = text;
            label.raycastTarget = false;
            return label;
        }

        // Lays a spline's points out as the editor saved them: its serialized fields are read from JSON.
        public static BezierSpline Spline (BezierSpline spline, params Vector3[] points) {
            string json = JsonUtility.ToJson(new SplineData { points = points });
            JsonUtility.FromJsonOverwrite(json, spline);
            return spline;
        }

        [System.Serializable]
        class SplineData {
            public Vector3[] points;
        }

        // A text whose words come from the strings table, in the chosen language.
        public static Text Label (string name, Transform parent, Rect rect, Strings strings, string id) {
            Text text = Text(name, parent, rect);
            SetLocalizedText localized = text.gameObject.Add<SetLocalizedText>();
            localized.strings = strings;
            localized.id = id;
            return text;
        }

        public static Rect Rect (float x, float y, float width, float height) { return new Rect(x, y, width, height); }
    }
}
