// Stand-in for UnityEngine's object model: Object, GameObject, Component, Behaviour, MonoBehaviour and
// ScriptableObject, with the lifecycle that Engine drives. Our own code, written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    /// <summary>
    /// Mimics Unity's object model, where destroyed objects compare as null. Each GameObject keeps
    /// its components in a list whose first entry is its Transform, and creation, activation,
    /// enabling, destruction and coroutines are handed to Engine.
    /// </summary>
    public class Object {
        internal bool destroyed;
        string objectName;

        public virtual string name { get { return objectName ?? ""; } set { objectName = value; } }

        internal static bool IsNull (Object o) { return o is null || o.destroyed; }

        public static implicit operator bool (Object o) { return !IsNull(o); }

        public static bool operator == (Object a, Object b) {
            bool aNull = IsNull(a), bNull = IsNull(b);
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator != (Object a, Object b) { return !(a == b); }

        public override bool Equals (object other) { return other is Object o ? this == o : other is null && IsNull(this); }

        public override int GetHashCode () { return System.Runtime.CompilerServices.RuntimeHelpers.GetHashCode(this); }

        public override string ToString () { return name + " (" + GetType().Name + ")"; }

        public static void Destroy (Object obj, float t = 0f) { Engine.Destroy(obj, t); }

        public static void DontDestroyOnLoad (Object target) { Engine.DontDestroyOnLoad(target); }

        public static T Instantiate<T> (T original) where T : Object { return (T) Engine.Instantiate(original); }

        public static T FindObjectOfType<T> () where T : Object { return Engine.FindObjects<T>().FirstOrDefault(); }

        public static T[] FindObjectsOfType<T> () where T : Object { return Engine.FindObjects<T>().ToArray(); }
    }

    public class ScriptableObject : Object {
        public static T CreateInstance<T> () where T : ScriptableObject { return (T) CreateInstance(typeof(T)); }

        public static ScriptableObject CreateInstance (Type type) {
            ScriptableObject instance = (ScriptableObject) Activator.CreateInstance(type, true);
            SerializedFields.FillSerializedFields(instance);
            return instance;
        }
    }

    public sealed class GameObject : Object {
        internal readonly List<Component> components = new List<Component>();
        internal Scene ownScene;
        bool active = true;

        public int layer;

        /// <summary>
        /// Any string can be assigned in this stub, unlike Unity, which throws when the tag is not
        /// defined.
        /// </summary>
        public string tag = "Untagged";

        public GameObject () : this("New Game Object") {}

        public GameObject (string name, params Type[] types) {
            this.name = name;
            ownScene = Engine.SceneForNewObjects;
            Engine.Register(this);
            bool rect = types.Contains(typeof(RectTransform));
            Transform t = rect ? new RectTransform() : new Transform();
            t.gameObject = this;
            components.Add(t);
            foreach(Type type in types) {
                if(type != typeof(RectTransform) && type != typeof(Transform)) {
                    AddComponent(type);
                }
            }
        }

        public Transform transform { get { return (Transform) components[0]; } }

        public GameObject gameObject { get { return this; } }

        public bool activeSelf { get { return active; } }

        public bool activeInHierarchy { get { return !destroyed && active && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public Scene scene { get { return transform.root.gameObject.ownScene; } }

        public void SetActive (bool value) {
            if(active == value) {
                return;
            }
            bool before = activeInHierarchy;
            active = value;
            bool after = activeInHierarchy;
            if(before != after) {
                Engine.ActivationChanged(this, after);
            }
        }

        public T AddComponent<T> () where T : Component { return (T) AddComponent(typeof(T)); }

        public Component AddComponent (Type type) {
            foreach(RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true)) {
                foreach(Type required in new[] { require.m_Type0, require.m_Type1 }) {
                    if(required != null && GetComponent(required) == null) {
                        AddComponent(required);
                    }
                }
            }
            if(type == typeof(RectTransform)) {
                return transform is RectTransform existing ? existing : ReplaceTransform();
            }
            Component component = (Component) Activator.CreateInstance(type, true);
            component.gameObject = this;
            SerializedFields.FillSerializedFields(component);
            components.Add(component);
            Engine.ComponentAdded(component);
            return component;
        }

        Component ReplaceTransform () {
            Transform old = transform;
            RectTransform rect = new RectTransform();
            rect.gameObject = this;
            rect.CopyFrom(old);
            components[0] = rect;
            return rect;
        }

        public T GetComponent<T> () { return (T) (object) GetComponent(typeof(T)); }

        public Component GetComponent (Type type) {
            foreach(Component c in components) {
                if(type.IsInstanceOfType(c) && !c.destroyed) {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T> () { return components.Where(c => c is T && !c.destroyed).Cast<T>().ToArray(); }

        public static GameObject Find (string name) {
            // Only exact names match here, whereas Unity also treats a name containing '/' as a
            // path through the hierarchy.
            return Engine.LiveObjects().FirstOrDefault(go => go.name == name && go.activeInHierarchy);
        }
    }

    public class Component : Object {
        internal GameObject owner;
        internal bool awoken;

        public GameObject gameObject { get { return owner; } internal set { owner = value; } }

        public Transform transform { get { return owner.transform; } }

        public override string name { get { return owner.name; } set { owner.name = value; } }

        /// <summary>
        /// Read-only in this stub, whereas Unity's Component.tag can also be set.
        /// </summary>
        public string tag { get { return owner.tag; } }

        public T GetComponent<T> () { return owner.GetComponent<T>(); }

        public Component GetComponent (Type type) { return owner.GetComponent(type); }

        public T[] GetComponents<T> () { return owner.GetComponents<T>(); }

        public T GetComponentInChildren<T> (bool includeInactive = false) {
            return GetComponentsInChildren<T>(includeInactive).FirstOrDefault();
        }

        public T[] GetComponentsInChildren<T> (bool includeInactive = false) {
            List<T> found = new List<T>();
            CollectInChildren(transform, includeInactive, found);
            return found.ToArray();
        }

        static void CollectInChildren<T> (Transform t, bool includeInactive, List<T> found) {
            if(!includeInactive && !t.gameObject.activeInHierarchy) {
                return;
            }
            found.AddRange(t.gameObject.GetComponents<T>());
            foreach(Transform child in t.children.ToArray()) {
                CollectInChildren(child, includeInactive, found);
            }
        }

        public T GetComponentInParent<T> () {
            for(Transform t = transform; t != null; t = t.parent) {
                if(t.gameObject.activeInHierarchy) {
                    T c = t.gameObject.GetComponent<T>();
                    if(c != null) {
                        return c;
                    }
                }
            }
            return default(T);
        }
    }

    public class Behaviour : Component {
        bool isEnabled = true;
        internal bool enableCalled;

        public bool enabled {
            get { return isEnabled; }
            set {
                if(isEnabled == value) {
                    return;
                }
                isEnabled = value;
                if(awoken && gameObject.activeInHierarchy) {
                    if(value) {
                        Engine.Enable(this);
                    }
                    else {
                        Engine.Disable(this);
                    }
                }
            }
        }

        internal void SetEnabledQuietly (bool value) { isEnabled = value; }

        public bool isActiveAndEnabled { get { return !destroyed && isEnabled && gameObject.activeInHierarchy; } }
    }

    public class MonoBehaviour : Behaviour {
        internal bool started;

        public Coroutine StartCoroutine (IEnumerator routine) { return Coroutines.Start(this, routine, null); }

        public Coroutine StartCoroutine (string methodName) { return StartCoroutine(methodName, null); }

        public Coroutine StartCoroutine (string methodName, object value) {
            var method = Messages.FindMethod(GetType(), methodName, value == null ? 0 : 1)
                ?? Messages.FindMethod(GetType(), methodName, 1);
            object[] args = method.GetParameters().Length == 0 ? null : new[] { value };
            return Coroutines.Start(this, (IEnumerator) method.Invoke(this, args), methodName);
        }

        public void StopCoroutine (Coroutine routine) { Coroutines.Stop(this, c => c == routine); }

        public void StopCoroutine (IEnumerator routine) { Coroutines.Stop(this, c => c.root == routine); }

        public void StopCoroutine (string methodName) { Coroutines.Stop(this, c => c.methodName == methodName); }

        public void Invoke (string methodName, float time) { Coroutines.Invoke(this, methodName, time); }

        public void CancelInvoke (string methodName) { Coroutines.CancelInvoke(this, methodName); }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class RequireComponent : Attribute {
        /// <summary>
        /// Only one or two required types fit here, whereas Unity also has a third field and a
        /// three-type constructor.
        /// </summary>
        public Type m_Type0, m_Type1;

        public RequireComponent (Type requiredComponent) { m_Type0 = requiredComponent; }

        public RequireComponent (Type requiredComponent, Type requiredComponent2) { m_Type0 = requiredComponent; m_Type1 = requiredComponent2; }
    }

    public sealed class ExecuteInEditMode : Attribute {}

    public sealed class SerializeField : Attribute {}

    public sealed class HideInInspector : Attribute {}

    /// <summary>
    /// These attribute constructors discard their arguments, unlike Unity, where the attributes
    /// keep them in public fields.
    /// </summary>
    public sealed class HeaderAttribute : Attribute { public HeaderAttribute (string header) {} }

    public sealed class RangeAttribute : Attribute { public RangeAttribute (float min, float max) {} }

    public sealed class TextAreaAttribute : Attribute { public TextAreaAttribute (int minLines, int maxLines) {} }

    public interface ISerializationCallbackReceiver {
        void OnBeforeSerialize ();
        void OnAfterDeserialize ();
    }
}

namespace UnityEngine.Serialization {
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
    public sealed class FormerlySerializedAsAttribute : Attribute { public FormerlySerializedAsAttribute (string oldName) {} }
}
