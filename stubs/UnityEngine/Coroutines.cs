// Stand-in for Unity's coroutines, yield instructions, Invoke, AsyncOperation, Time and Debug. Our own code,
// written from the game's callers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class YieldInstruction {}

    public sealed class WaitForEndOfFrame : YieldInstruction {}

    public sealed class WaitForSeconds : YieldInstruction {
        internal readonly float seconds;

        public WaitForSeconds (float seconds) { this.seconds = seconds; }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction {
        readonly float until;

        public WaitForSecondsRealtime (float time) { until = Time.realtimeSinceStartup + time; }

        public override bool keepWaiting { get { return Time.realtimeSinceStartup < until; } }
    }

    public abstract class CustomYieldInstruction : IEnumerator {
        public abstract bool keepWaiting { get; }

        public object Current { get { return null; } }

        public bool MoveNext () { return keepWaiting; }

        public void Reset () {}
    }

    public class AsyncOperation : YieldInstruction {
        readonly Action complete;

        internal AsyncOperation (Action complete) { this.complete = complete; }

        public bool allowSceneActivation { get; set; } = true;

        public bool isDone { get; private set; }

        /// <summary>
        /// Progress reads 0.9 from the moment the operation exists until Complete runs, then 1. In
        /// Unity it rises from 0 as the load proceeds and only holds at 0.9 while
        /// allowSceneActivation is false.
        /// </summary>
        public float progress { get { return isDone ? 1f : 0.9f; } }

        internal void Complete () {
            complete();
            isDone = true;
        }
    }

    public sealed class Coroutine : YieldInstruction {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator root;
        internal readonly string methodName;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal readonly List<Coroutine> waiters = new List<Coroutine>();
        internal object waitingFor;
        internal int resumeFrame;
        internal float resumeTime;
        internal bool done;

        internal Coroutine (MonoBehaviour owner, IEnumerator root, string methodName) {
            this.owner = owner;
            this.root = root;
            this.methodName = methodName;
            stack.Push(root);
        }
    }

    static class Coroutines {
        class Invocation {
            public MonoBehaviour owner;
            public string methodName;
            public float time;
        }

        static List<Coroutine> running = new List<Coroutine>();
        static List<Invocation> invocations = new List<Invocation>();
        static readonly object nextFrame = new object();
        static bool endOfFrame;

        internal static void Reset () {
            running = new List<Coroutine>();
            invocations = new List<Invocation>();
        }

        internal static Coroutine Start (MonoBehaviour owner, IEnumerator routine, string methodName) {
            if(routine == null) {
                return null;
            }
            if(!owner.gameObject.activeInHierarchy) {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            Coroutine coroutine = new Coroutine(owner, routine, methodName);
            running.Add(coroutine);
            Advance(coroutine);
            return coroutine;
        }

        internal static void Stop (MonoBehaviour owner, Func<Coroutine, bool> which) {
            foreach(Coroutine c in running.Where(c => c.owner == (object) owner && which(c)).ToArray()) {
                Finish(c);
            }
        }

        static void Finish (Coroutine c) {
            if(c.done) {
                return;
            }
            c.done = true;
            running.Remove(c);
            foreach(Coroutine waiter in c.waiters.ToArray()) {
                Advance(waiter);
            }
        }

        static void Advance (Coroutine c) {
            c.waitingFor = null;
            while(!c.done) {
                IEnumerator top = c.stack.Peek();
                bool moved;
                try {
                    moved = top.MoveNext();
                }
                catch(Exception e) {
                    Debug.LogException(e);
                    Finish(c);
                    return;
                }
                if(c.done) {
                    return;
                }
                if(!moved) {
                    c.stack.Pop();
                    if(c.stack.Count == 0) {
                        Finish(c);
                        return;
                    }
                    continue;
                }
                object current = top.Current;
                if(current is IEnumerator nested && !(current is CustomYieldInstruction)) {
                    c.stack.Push(nested);
                    continue;
                }
                if(current is Coroutine other) {
                    if(other.done) {
                        continue;
                    }
                    other.waiters.Add(c);
                }
                if(current is AsyncOperation operation && operation.isDone) {
                    continue;
                }
                c.waitingFor = current ?? nextFrame;
                c.resumeFrame = Time.frameCount + (endOfFrame || !(current is WaitForEndOfFrame) ? 1 : 0);
                c.resumeTime = current is WaitForSeconds wait ? Time.time + wait.seconds : 0f;
                return;
            }
        }

        static bool Ready (Coroutine c) {
            switch(c.waitingFor) {
                case WaitForEndOfFrame _:
                    return endOfFrame && Time.frameCount >= c.resumeFrame;
                case WaitForSeconds _:
                    return !endOfFrame && Time.time >= c.resumeTime;
                case CustomYieldInstruction custom:
                    return !endOfFrame && !custom.keepWaiting;
                case AsyncOperation operation:
                    return !endOfFrame && operation.isDone;
                case WWW www:
                    return !endOfFrame && www.isDone;
                case Coroutine _:
                    return false;
                default:
                    return !endOfFrame && Time.frameCount >= c.resumeFrame;
            }
        }

        // Resumes what waits on this point of the frame: after Update, or at the end of the frame.
        internal static void RunFrame (bool atEndOfFrame) {
            endOfFrame = atEndOfFrame;
            try {
                if(!atEndOfFrame) {
                    foreach(Invocation due in invocations.Where(i => i.time <= Time.time).ToArray()) {
                        invocations.Remove(due);
                        if(due.owner) {
                            // A method name with no matching method is skipped here without a
                            // word. Unity logs an error when an Invoke names a method that cannot
                            // be called.
                            Messages.Send(due.owner, due.methodName);
                        }
                    }
                }
                foreach(Coroutine c in running.ToArray()) {
                    if(!c.done && c.waitingFor != null && Ready(c)) {
                        Advance(c);
                    }
                }
            }
            finally {
                endOfFrame = false;
            }
        }

        internal static void Invoke (MonoBehaviour owner, string methodName, float time) {
            invocations.Add(new Invocation { owner = owner, methodName = methodName, time = Time.time + time });
        }

        internal static void CancelInvoke (MonoBehaviour owner, string methodName) {
            invocations.RemoveAll(i => i.owner == (object) owner && i.methodName == methodName);
        }
    }

    public static class Time {
        public static float deltaTime { get; private set; }

        public static float unscaledDeltaTime { get; private set; }

        public static float time { get; private set; }

        public static float unscaledTime { get; private set; }

        public static float realtimeSinceStartup { get; private set; }

        public static float timeScale { get; set; } = 1f;

        public static int frameCount { get; private set; }

        internal static void Reset () {
            deltaTime = unscaledDeltaTime = time = unscaledTime = realtimeSinceStartup = 0f;
            timeScale = 1f;
            frameCount = 0;
        }

        internal static void Advance (float delta) {
            frameCount++;
            unscaledDeltaTime = delta;
            deltaTime = delta * timeScale;
            time += deltaTime;
            unscaledTime += delta;
            // realtimeSinceStartup grows only by the delta each Step passes in, not by wall-clock
            // time as in Unity, so WaitForSecondsRealtime here waits on stepped time.
            realtimeSinceStartup += delta;
        }
    }

    public static class Debug {
        // What was logged as an error or an exception since the last Reset, for the example and the tests.
        public static readonly List<string> errors = new List<string>();

        public static bool quiet;

        public static void Log (object message) { Write("", message); }

        public static void LogWarning (object message) { Write("warning: ", message); }

        public static void LogError (object message) {
            errors.Add(message?.ToString());
            Write("error: ", message);
        }

        public static void LogException (Exception exception) {
            errors.Add(exception.ToString());
            Write("exception: ", exception);
        }

        static void Write (string kind, object message) {
            if(!quiet) {
                Console.Error.WriteLine("[log] " + kind + message);
            }
        }
    }
}
