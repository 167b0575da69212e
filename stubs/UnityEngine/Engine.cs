// The engine's own part of the Unity stand-in: the scene registry, scene loading, the object lifecycle
// (Awake, OnEnable, Start, Update, LateUpdate, OnGUI, OnDisable, OnDestroy), Instantiate and Destroy, and the
// frame step that the example and the tests call. Not a Unity type; our own code.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public static class Engine {
        internal class SceneData {
            public string name;
            public int handle;
            public bool loaded;
        }

        static readonly Dictionary<string, Action> builders = new Dictionary<string, Action>();
        static List<GameObject> objects = new List<GameObject>();
        static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        static List<SceneData> scenes = new List<SceneData>();
        static List<KeyValuePair<Object, float>> pendingDestroy = new List<KeyValuePair<Object, float>>();
        static List<AsyncOperation> operations = new List<AsyncOperation>();
        static SceneData activeScene, buildingScene, persistentScene;
        static int handles;
        static int building;

        // Set by Application.Quit; the example's loop ends when it is set.
        public static bool QuitRequested { get; internal set; }

        // Clears every object, scene and timer, so that a new game can be started in the same process.
        public static void Reset () {
            foreach(GameObject go in objects.Where(o => o.transform.parent == null).ToArray()) {
                DestroyNow(go);
            }
            foreach(GameObject go in objects) {
                go.destroyed = true;
                go.components.ForEach(c => c.destroyed = true);
            }
            objects = new List<GameObject>();
            behaviours = new List<MonoBehaviour>();
            scenes = new List<SceneData>();
            pendingDestroy = new List<KeyValuePair<Object, float>>();
            operations = new List<AsyncOperation>();
            activeScene = buildingScene = persistentScene = null;
            builders.Clear();
            QuitRequested = false;
            Coroutines.Reset();
            Time.Reset();
            Input.Reset();
            Social.Reset();
            Debug.errors.Clear();
        }

        public static void RegisterScene (string name, Action build) { builders[name] = build; }

        public static bool HasScene (string name) { return builders.ContainsKey(name); }

        // Loads a scene alone (as the player loads the first scene): the objects are built, then woken.
        public static void LoadScene (string name) {
            foreach(SceneData old in scenes.Where(s => s.loaded && s != persistentScene).ToArray()) {
                Unload(old);
            }
            activeScene = Load(name);
        }

        // Builds objects that belong to no scene, as prefabs and other assets do: nothing wakes them and no
        // lookup finds them; Instantiate makes live copies.
        public static T BuildAsset<T> (Func<T> build) {
            SceneData before = buildingScene;
            buildingScene = new SceneData { name = "", handle = ++handles };
            building++;
            try {
                return build();
            }
            finally {
                building--;
                buildingScene = before;
            }
        }

        internal static SceneData Load (string name) {
            if(!builders.TryGetValue(name, out Action build)) {
                throw new ArgumentException("Scene '" + name + "' is not registered.");
            }
            SceneData scene = new SceneData { name = name, handle = ++handles, loaded = true };
            scenes.Add(scene);
            SceneData before = buildingScene;
            buildingScene = scene;
            building++;
            try {
                build();
            }
            finally {
                building--;
                buildingScene = before;
            }
            foreach(GameObject go in objects.Where(o => o.scene.data == scene).ToArray()) {
                if(go.activeInHierarchy) {
                    Awaken(go);
                }
            }
            return scene;
        }

        internal static void Unload (SceneData scene) {
            foreach(GameObject go in objects.Where(o => o.transform.parent == null && o.ownScene.data == scene).ToArray()) {
                DestroyNow(go);
            }
            scene.loaded = false;
            scenes.Remove(scene);
            if(activeScene == scene) {
                activeScene = scenes.FirstOrDefault(s => s.loaded && s != persistentScene);
            }
        }

        internal static SceneData FindScene (string name) { return scenes.FirstOrDefault(s => s.loaded && s.name == name); }

        internal static SceneData ActiveScene { get { return activeScene; } set { activeScene = value; } }

        internal static Scene SceneForNewObjects {
            get {
                if(buildingScene == null && activeScene == null) {
                    activeScene = new SceneData { name = "", handle = ++handles, loaded = true };
                    scenes.Add(activeScene);
                }
                return new Scene(buildingScene ?? activeScene);
            }
        }

        internal static void Queue (AsyncOperation operation) { operations.Add(operation); }

        internal static void Register (GameObject go) { objects.Add(go); }

        static bool IsLive (GameObject go) {
            SceneData scene = go.scene.data;
            return !go.destroyed && scene != null && scene.loaded;
        }

        internal static IEnumerable<GameObject> LiveObjects () { return objects.Where(IsLive).ToArray(); }

        internal static IEnumerable<T> FindObjects<T> () {
            foreach(GameObject go in LiveObjects()) {
                if(go.activeInHierarchy) {
                    foreach(T c in go.GetComponents<T>()) {
                        yield return c;
                    }
                }
            }
        }

        internal static bool Messaging (GameObject go) { return building == 0 && IsLive(go); }

        internal static void ComponentAdded (Component component) {
            if(component is MonoBehaviour mb) {
                behaviours.Add(mb);
            }
            if(Messaging(component.gameObject) && component.gameObject.activeInHierarchy) {
                Wake(component);
            }
        }

        static void Wake (Component c) {
            if(c.destroyed || !c.gameObject.activeInHierarchy) {
                return;
            }
            if(!c.awoken) {
                c.awoken = true;
                Messages.Send(c, "Awake");
            }
            if(c is Behaviour b && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) {
                Enable(b);
            }
        }

        static void Awaken (GameObject go) {
            foreach(Component c in go.components.ToArray()) {
                Wake(c);
            }
        }

        internal static void Enable (Behaviour b) {
            if(!b.enableCalled) {
                b.enableCalled = true;
                Messages.Send(b, "OnEnable");
            }
        }

        internal static void Disable (Behaviour b) {
            if(b.enableCalled) {
                b.enableCalled = false;
                Messages.Send(b, "OnDisable");
            }
        }

        static List<GameObject> Subtree (GameObject go) {
            List<GameObject> list = new List<GameObject> { go };
            for(int i = 0; i < list.Count; i++) {
                list.AddRange(list[i].transform.children.Select(t => t.gameObject));
            }
            return list;
        }

        internal static void ActivationChanged (GameObject go, bool active) {
            if(!Messaging(go)) {
                return;
            }
            foreach(GameObject each in Subtree(go)) {
                if(active && each.activeInHierarchy) {
                    Awaken(each);
                }
                else if(!active && !each.activeInHierarchy) {
                    foreach(Component c in each.components.ToArray()) {
                        if(c is Behaviour b) {
                            Disable(b);
                        }
                        if(c is MonoBehaviour mb) {
                            Coroutines.Stop(mb, r => true);
                        }
                    }
                }
            }
        }

        public static Object Instantiate (Object original) {
            if(original is ScriptableObject) {
                return (Object) SerializedFields.CloneObject(original, new Dictionary<object, object>());
            }
            GameObject source = original is Component comp ? comp.gameObject : (GameObject) original;
            Dictionary<object, object> map = new Dictionary<object, object>();
            GameObject clone;
            SceneData before = buildingScene;
            buildingScene = activeScene ?? SceneForNewObjects.data;
            building++;
            try {
                clone = CloneStructure(source, null, map);
                clone.name = source.name + "(Clone)";
                foreach(KeyValuePair<object, object> pair in map.ToArray()) {
                    if(pair.Key is Component from && !(from is Transform)) {
                        SerializedFields.CopyFields(from, pair.Value, map);
                    }
                }
            }
            finally {
                building--;
                buildingScene = before;
            }
            if(Messaging(clone)) {
                foreach(GameObject go in Subtree(clone)) {
                    if(go.activeInHierarchy) {
                        Awaken(go);
                    }
                }
            }
            return (Object) map[original];
        }

        static GameObject CloneStructure (GameObject source, Transform parent, Dictionary<object, object> map) {
            GameObject go = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : Type.EmptyTypes);
            go.layer = source.layer;
            go.tag = source.tag;
            go.SetActive(source.activeSelf);
            map[source] = go;
            map[source.transform] = go.transform;
            if(parent != null) {
                go.transform.SetParent(parent, false);
            }
            go.transform.CopyValues(source.transform);
            foreach(Component c in source.components.Skip(1)) {
                if(c.destroyed) {
                    continue;
                }
                Component copy = (Component) Activator.CreateInstance(c.GetType(), true);
                copy.gameObject = go;
                go.components.Add(copy);
                if(copy is MonoBehaviour mb) {
                    behaviours.Add(mb);
                }
                if(c is Behaviour b) {
                    ((Behaviour) copy).SetEnabledQuietly(b.enabled);
                }
                map[c] = copy;
            }
            foreach(Transform child in source.transform.children) {
                CloneStructure(child.gameObject, go.transform, map);
            }
            return go;
        }

        internal static void Destroy (Object obj, float delay) {
            if(!IsNullOrDone(obj)) {
                pendingDestroy.Add(new KeyValuePair<Object, float>(obj, delay > 0f ? Time.time + delay : -1f));
            }
        }

        static bool IsNullOrDone (Object obj) { return obj is null || obj.destroyed; }

        internal static void DontDestroyOnLoad (Object target) {
            GameObject go = target is Component c ? c.gameObject : target as GameObject;
            if(go == null) {
                return;
            }
            if(persistentScene == null) {
                persistentScene = new SceneData { name = "DontDestroyOnLoad", handle = ++handles, loaded = true };
                scenes.Add(persistentScene);
            }
            // Moves the root of the target's hierarchy without complaint. Unity only does this for
            // root objects or their components, and warns for a child.
            go.transform.root.gameObject.ownScene = new Scene(persistentScene);
        }

        internal static void DestroyNow (Object obj) {
            if(IsNullOrDone(obj)) {
                return;
            }
            if(obj is GameObject go) {
                if(go.activeInHierarchy && Messaging(go)) {
                    go.SetActive(false);
                }
                foreach(Transform child in go.transform.children.ToArray()) {
                    DestroyNow(child.gameObject);
                }
                foreach(Component c in go.components.ToArray().Reverse()) {
                    DestroyComponent(c);
                }
                go.transform.SetParent(null, false);
                go.destroyed = true;
                objects.Remove(go);
            }
            else if(obj is Component c) {
                if(c is Behaviour b) {
                    Disable(b);
                }
                DestroyComponent(c);
                c.gameObject.components.Remove(c);
            }
            else {
                obj.destroyed = true;
            }
        }

        static void DestroyComponent (Component c) {
            if(c is MonoBehaviour mb) {
                Coroutines.Stop(mb, r => true);
                behaviours.Remove(mb);
            }
            if(c.awoken && !(c is Transform)) {
                Messages.Send(c, "OnDestroy");
            }
            c.destroyed = true;
        }

        // One frame: time, input, scene operations, Start, Update, coroutines, LateUpdate, OnGUI, the end of
        // the frame and the destroys that are due.
        public static void Step (float deltaTime) {
            Time.Advance(deltaTime);
            Input.BeginFrame();
            RunOperations();
            CallStarts();
            CallAll("Update");
            Coroutines.RunFrame(false);
            CallStarts();
            CallAll("LateUpdate");
            // OnGUI runs once per queued input event and not at all in a frame without events.
            // Unity also calls it for layout and repaint every frame.
            foreach(Event e in Input.TakeEvents()) {
                Event.current = e;
                CallAll("OnGUI");
            }
            Event.current = null;
            Coroutines.RunFrame(true);
            foreach(KeyValuePair<Object, float> due in pendingDestroy.Where(p => p.Value <= Time.time).ToArray()) {
                pendingDestroy.Remove(due);
                DestroyNow(due.Key);
            }
            Input.EndFrame();
        }

        static void RunOperations () {
            // Every queued scene load or unload finishes whole at the start of the next Step, in
            // order. A scene therefore never spends more than one frame loading, as it can in
            // Unity.
            while(operations.Count > 0) {
                AsyncOperation operation = operations[0];
                if(!operation.allowSceneActivation) {
                    return;
                }
                operations.RemoveAt(0);
                operation.Complete();
            }
        }

        static void CallStarts () {
            foreach(MonoBehaviour b in behaviours.ToArray()) {
                if(!b.started && b.awoken && b.isActiveAndEnabled && Messaging(b.gameObject)) {
                    b.started = true;
                    Messages.Send(b, "Start");
                }
            }
        }

        static void CallAll (string message) {
            foreach(MonoBehaviour b in behaviours.ToArray()) {
                if(b.started && b.isActiveAndEnabled && Messaging(b.gameObject)) {
                    Messages.Send(b, message);
                }
            }
        }

        // Sends a message with an argument to every live behaviour, as the player does for OnApplicationPause.
        public static void Broadcast (string message, params object[] args) {
            foreach(MonoBehaviour b in behaviours.ToArray()) {
                if(b.awoken && Messaging(b.gameObject)) {
                    Messages.Send(b, message, args);
                }
            }
        }
    }

    static class Messages {
        static readonly Dictionary<(Type, string, int), MethodInfo> cache = new Dictionary<(Type, string, int), MethodInfo>();

        internal static MethodInfo FindMethod (Type type, string name, int parameters) {
            if(cache.TryGetValue((type, name, parameters), out MethodInfo found)) {
                return found;
            }
            for(Type t = type; t != null && found == null; t = t.BaseType) {
                found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(m => m.Name == name && m.GetParameters().Length == parameters);
            }
            cache[(type, name, parameters)] = found;
            return found;
        }

        internal static void Send (Component target, string message, params object[] args) {
            MethodInfo method = FindMethod(target.GetType(), message, args.Length);
            if(method == null) {
                return;
            }
            try {
                object result = method.Invoke(target, args.Length == 0 ? null : args);
                if(result is System.Collections.IEnumerator routine && target is MonoBehaviour mb) {
                    mb.StartCoroutine(routine);
                }
            }
            catch(TargetInvocationException e) {
                Debug.LogException(e.InnerException);
            }
        }
    }
}

namespace UnityEngine.SceneManagement {
    public enum LoadSceneMode { Single, Additive }

    public struct Scene {
        internal readonly Engine.SceneData data;

        internal Scene (Engine.SceneData data) { this.data = data; }

        public string name { get { return data?.name; } }

        public bool isLoaded { get { return data != null && data.loaded; } }

        public static bool operator == (Scene a, Scene b) { return a.data == b.data; }

        public static bool operator != (Scene a, Scene b) { return a.data != b.data; }

        public override bool Equals (object other) { return other is Scene s && s == this; }

        public override int GetHashCode () { return data?.handle ?? 0; }
    }

    public static class SceneManager {
        public static Scene GetActiveScene () { return new Scene(Engine.ActiveScene); }

        public static bool SetActiveScene (Scene scene) {
            if(!scene.isLoaded) {
                return false;
            }
            Engine.ActiveScene = scene.data;
            return true;
        }

        public static AsyncOperation LoadSceneAsync (string sceneName, LoadSceneMode mode) {
            if(!Engine.HasScene(sceneName)) {
                Debug.LogError("Scene '" + sceneName + "' couldn't be loaded because it has not been added to the build settings.");
                return null;
            }
            AsyncOperation operation = new AsyncOperation(() => {
                if(mode == LoadSceneMode.Single) {
                    Engine.LoadScene(sceneName);
                }
                else {
                    Engine.Load(sceneName);
                }
            });
            Engine.Queue(operation);
            return operation;
        }

        public static AsyncOperation UnloadSceneAsync (string sceneName) {
            Engine.SceneData scene = Engine.FindScene(sceneName);
            if(scene == null) {
                Debug.LogError("Scene to unload is invalid: " + sceneName);
                return null;
            }
            AsyncOperation operation = new AsyncOperation(() => Engine.Unload(scene));
            Engine.Queue(operation);
            return operation;
        }
    }
}
