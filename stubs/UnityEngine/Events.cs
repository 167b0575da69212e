// Stand-in for UnityEngine.Events: UnityEvent with its listeners and UnityAction. Our own code.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events {
    public delegate void UnityAction ();

    public delegate void UnityAction<T0> (T0 arg0);

    public delegate void UnityAction<T0, T1> (T0 arg0, T1 arg1);

    [Serializable]
    public abstract class UnityEventBase {
        /// <summary>
        /// Only listeners added from code are held. Unity's UnityEvent also keeps persistent
        /// listeners set in the Inspector, which this stub does not have.
        /// </summary>
        [NonSerialized] readonly List<Delegate> listeners = new List<Delegate>();

        protected void Add (Delegate listener) { listeners.Add(listener); }

        protected void Remove (Delegate listener) {
            int index = listeners.FindLastIndex(l => l.Equals(listener));
            if(index >= 0) {
                listeners.RemoveAt(index);
            }
        }

        protected IEnumerable<T> Listeners<T> () where T : Delegate {
            foreach(Delegate listener in listeners.ToArray()) {
                yield return (T) listener;
            }
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase {
        public void AddListener (UnityAction call) { Add(call); }

        public void RemoveListener (UnityAction call) { Remove(call); }

        public void Invoke () {
            foreach(UnityAction call in Listeners<UnityAction>()) {
                call();
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase {
        public void AddListener (UnityAction<T0> call) { Add(call); }

        public void RemoveListener (UnityAction<T0> call) { Remove(call); }

        public void Invoke (T0 arg0) {
            foreach(UnityAction<T0> call in Listeners<UnityAction<T0>>()) {
                call(arg0);
            }
        }
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase {
        public void AddListener (UnityAction<T0, T1> call) { Add(call); }

        public void RemoveListener (UnityAction<T0, T1> call) { Remove(call); }

        public void Invoke (T0 arg0, T1 arg1) {
            foreach(UnityAction<T0, T1> call in Listeners<UnityAction<T0, T1>>()) {
                call(arg0, arg1);
            }
        }
    }
}
