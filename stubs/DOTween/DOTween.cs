// Small working replacement for the DOTween tweening library (DG.Tweening): our own code, written from the game's callers.
using System;
using System.Collections.Generic;
using DG.Tweening.Core;
using UnityEngine;
using UnityEngine.UI;

namespace DG.Tweening.Core {
    public delegate T DOGetter<out T> ();
    public delegate void DOSetter<in T> (T pNewValue);
}

namespace DG.Tweening {
    public delegate void TweenCallback ();

    public enum Ease { Linear, InSine, OutSine, InOutSine, InQuad, OutQuad, InOutQuad, InCubic, OutCubic, InOutCubic, OutBounce }

    public enum LoopType { Restart, Yoyo }

    public enum LogBehaviour { ErrorsOnly }

    public enum RotateMode { Fast }

    // Base of every tween. Times: a tween waits its delay, then plays its loops; elapsed counts the time played.
    public abstract class Tween {
        internal object target;
        internal float delay, elapsedDelay, elapsed;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease ease;
        internal bool relative, started, killed, nested, delayDone;
        internal int createdFrame = Time.frameCount;
        internal TweenCallback onComplete;

        internal abstract float OneLoop { get; }

        internal float Full { get { return loops < 0 ? float.PositiveInfinity : OneLoop * loops; } }

        // Puts the tween at the given played time (0..Full), capturing its start values the first time.
        internal void Render (float time) {
            float d = OneLoop;
            int k;
            float local;
            if(d <= 0f) {
                k = Math.Max(loops, 1) - 1;
                local = d;
            }
            else if(loops >= 0 && time >= d * loops) {
                k = loops - 1;
                local = d;
            }
            else {
                k = (int) Math.Floor(time / d);
                local = time - k * d;
            }
            if(loopType == LoopType.Yoyo && k % 2 == 1) {
                local = d - local;
            }
            if(!started) {
                started = true;
                Startup();
            }
            Goto(d <= 0f ? 1f : Easing.Evaluate(ease, local / d));
        }

        internal virtual void Startup () {}

        internal abstract void Goto (float eased);

        internal virtual bool TargetGone () { return target is UnityEngine.Object o && o == null; }

        // One frame of a top-level tween; true when it has finished.
        internal bool Advance (float dt) {
            if(!delayDone) {
                elapsedDelay += dt;
                if(elapsedDelay < delay) {
                    return false;
                }
                dt = elapsedDelay - delay;
                delayDone = true;
            }
            elapsed += dt;
            float d = OneLoop;
            if(loops < 0 && d > 0f && elapsed >= 2f * d) {
                elapsed %= 2f * d;
            }
            if(loops >= 0 && elapsed >= Full) {
                elapsed = Full;
                Render(elapsed);
                return true;
            }
            Render(elapsed);
            return false;
        }

        internal void FireComplete () {
            if(onComplete == null) {
                return;
            }
            try {
                onComplete();
            }
            catch(Exception e) {
                Debug.LogException(e);
            }
        }
    }

    public abstract class Tweener : Tween {
        internal Tweener () { ease = Ease.OutQuad; }
    }

    sealed class TweenerCore<T> : Tweener {
        readonly DOGetter<T> getter;
        readonly DOSetter<T> setter;
        readonly Func<T, T, float, T> lerp;
        readonly Func<T, T, T> add;
        readonly T endValue;
        readonly float duration;
        T from, to;

        internal TweenerCore (DOGetter<T> getter, DOSetter<T> setter, T endValue, float duration, Func<T, T, float, T> lerp, Func<T, T, T> add) {
            this.getter = getter;
            this.setter = setter;
            this.endValue = endValue;
            this.duration = Math.Max(duration, 0f);
            this.lerp = lerp;
            this.add = add;
        }

        internal override float OneLoop { get { return duration; } }

        internal override void Startup () {
            from = getter();
            to = relative ? add(from, endValue) : endValue;
        }

        internal override void Goto (float eased) { setter(lerp(from, to, eased)); }
    }

    public sealed class Sequence : Tween {
        sealed class Item {
            public Tween tween;
            public float start, span, last;
            public bool rendered;
        }

        readonly List<Item> items = new List<Item>();
        float lastAt, position;

        internal Sequence () { ease = Ease.Linear; }

        internal override float OneLoop {
            get {
                float d = 0f;
                foreach(Item item in items) {
                    d = Math.Max(d, item.start + item.span);
                }
                return d;
            }
        }

        internal Sequence Add (float at, Tween t) {
            if(t == null || t.killed || t.nested || t == this) {
                return this;
            }
            DOTween.active.Remove(t);
            t.nested = true;
            if(t.loops < 0) {
                t.loops = 1;
            }
            Item item = new Item { tween = t, start = at + t.delay, span = t.Full };
            int index = items.FindLastIndex(i => i.start <= item.start) + 1;
            items.Insert(index, item);
            lastAt = at;
            return this;
        }

        internal float LastAt { get { return lastAt; } }

        // Items play from their start; going forward they are put in place in order of start, going back in
        // reverse, and an item is only touched when its own time changes, so that later items win.
        internal override void Goto (float eased) {
            float time = OneLoop * eased;
            bool forward = time >= position;
            position = time;
            for(int n = 0; n < items.Count; n++) {
                Item item = items[forward ? n : items.Count - 1 - n];
                if(!item.rendered && time < item.start) {
                    continue;
                }
                float t = Math.Min(Math.Max(time - item.start, 0f), item.span);
                if(item.rendered && t == item.last) {
                    continue;
                }
                bool reachedEnd = t >= item.span && (!item.rendered || item.last < item.span);
                item.rendered = true;
                item.last = t;
                item.tween.Render(t);
                if(reachedEnd && forward) {
                    item.tween.FireComplete();
                }
            }
        }

        internal override bool TargetGone () { return items.Exists(i => i.tween.TargetGone()); }
    }

    static class Easing {
        internal static float Evaluate (Ease ease, float t) {
            const float halfPi = (float) (Math.PI / 2);
            switch(ease) {
            case Ease.InSine: return 1f - (float) Math.Cos(t * halfPi);
            case Ease.OutSine: return (float) Math.Sin(t * halfPi);
            case Ease.InOutSine: return (1f - (float) Math.Cos(t * Math.PI)) / 2f;
            case Ease.InQuad: return t * t;
            case Ease.OutQuad: return t * (2f - t);
            case Ease.InOutQuad: return t < 0.5f ? 2f * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) / 2f;
            case Ease.InCubic: return t * t * t;
            case Ease.OutCubic: return 1f - (1f - t) * (1f - t) * (1f - t);
            case Ease.InOutCubic: return t < 0.5f ? 4f * t * t * t : 1f - (2f - 2f * t) * (2f - 2f * t) * (2f - 2f * t) / 2f;
            case Ease.OutBounce: return Bounce(t);
            default: return t;
            }
        }

        static float Bounce (float t) {
            const float k = 7.5625f, w = 2.75f;
            if(t < 1f / w) {
                return k * t * t;
            }
            if(t < 2f / w) {
                t -= 1.5f / w;
                return k * t * t + 0.75f;
            }
            if(t < 2.5f / w) {
                t -= 2.25f / w;
                return k * t * t + 0.9375f;
            }
            t -= 2.625f / w;
            return k * t * t + 0.984375f;
        }
    }

    // Advances every running tween once per frame by the scaled frame time.
    sealed class TweenDriver : MonoBehaviour {
        void Update () { DOTween.Tick(Time.deltaTime); }
    }

    public static class DOTween {
        internal static readonly List<Tween> active = new List<Tween>();
        static TweenDriver driver;

        /// <summary>
        /// All three arguments are ignored here, and only the driver object is made; DOTween's Init
        /// applies its recycling, safe-mode and log settings.
        /// </summary>
        public static void Init (bool? recycleAllByDefault = null, bool? useSafeMode = null, LogBehaviour? logBehaviour = null) { EnsureDriver(); }

        static void EnsureDriver () {
            if(driver != null) {
                return;
            }
            if(!(driver is null)) {
                // The driver was destroyed (the engine was reset): what it was running belongs to the old game.
                active.Clear();
            }
            GameObject go = new GameObject("[DOTween]");
            driver = go.AddComponent<TweenDriver>();
            UnityEngine.Object.DontDestroyOnLoad(go);
        }

        internal static T Add<T> (T tween) where T : Tween {
            EnsureDriver();
            active.Add(tween);
            return tween;
        }

        internal static void Tick (float dt) {
            int frame = Time.frameCount;
            foreach(Tween t in active.ToArray()) {
                if(t.killed || t.createdFrame == frame) {
                    continue;
                }
                if(t.TargetGone()) {
                    Kill(t);
                    continue;
                }
                bool done;
                try {
                    done = t.Advance(dt);
                }
                catch(Exception e) {
                    Debug.LogException(e);
                    Kill(t);
                    continue;
                }
                if(done) {
                    Kill(t);
                    t.FireComplete();
                }
            }
        }

        internal static void Kill (Tween t) {
            t.killed = true;
            active.Remove(t);
        }

        public static Sequence Sequence () { return Add(new Sequence()); }

        public static Tweener To (DOGetter<float> getter, DOSetter<float> setter, float endValue, float duration) {
            return Add(new TweenerCore<float>(getter, setter, endValue, duration, Mathf.LerpUnclamped, (a, b) => a + b));
        }

        public static Tweener To (DOGetter<Vector2> getter, DOSetter<Vector2> setter, Vector2 endValue, float duration) {
            return Add(new TweenerCore<Vector2>(getter, setter, endValue, duration, Vector2.LerpUnclamped, (a, b) => a + b));
        }

        public static Tweener To (DOGetter<Vector3> getter, DOSetter<Vector3> setter, Vector3 endValue, float duration) {
            return Add(new TweenerCore<Vector3>(getter, setter, endValue, duration, Vector3.LerpUnclamped, (a, b) => a + b));
        }

        internal static Tweener ToColor (DOGetter<Color> getter, DOSetter<Color> setter, Color endValue, float duration) {
            return Add(new TweenerCore<Color>(getter, setter, endValue, duration,
                (a, b, t) => new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t),
                (a, b) => new Color(a.r + b.r, a.g + b.g, a.b + b.b, a.a + b.a)));
        }

        // Rotation along the shortest path: spherical interpolation between the start and end orientations.
        internal static Tweener ToRotation (DOGetter<Quaternion> getter, DOSetter<Quaternion> setter, Vector3 endEuler, float duration) {
            return Add(new TweenerCore<Quaternion>(getter, setter, Quaternion.Euler(endEuler), duration, Slerp,
                (a, b) => Quaternion.Euler(a.eulerAngles + endEuler)));
        }

        static Quaternion Slerp (Quaternion a, Quaternion b, float t) {
            float dot = Quaternion.Dot(a, b);
            if(dot < 0f) {
                dot = -dot;
                b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
            }
            float wa = 1f - t, wb = t;
            if(dot < 0.9995f) {
                double angle = Math.Acos(Math.Min(dot, 1f)), sin = Math.Sin(angle);
                wa = (float) (Math.Sin((1f - t) * angle) / sin);
                wb = (float) (Math.Sin(t * angle) / sin);
            }
            Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
            float m = (float) Math.Sqrt(Quaternion.Dot(q, q));
            return m > 0f ? new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m) : b;
        }
    }

    public static class ShortcutExtensions {
        static Tweener On (Tweener t, object target) {
            t.target = target;
            return t;
        }

        static float Snap (float v, bool snapping) { return snapping ? (float) Math.Round(v) : v; }

        public static int DOKill (this Component target, bool complete = false) {
            int count = 0;
            foreach(Tween t in DOTween.active.ToArray()) {
                if(!t.killed && ReferenceEquals(t.target, target)) {
                    t.Kill(complete);
                    count++;
                }
            }
            return count;
        }

        public static Tweener DOMove (this Transform target, Vector3 endValue, float duration, bool snapping = false) {
            return On(DOTween.To(() => target.position,
                v => target.position = new Vector3(Snap(v.x, snapping), Snap(v.y, snapping), Snap(v.z, snapping)), endValue, duration), target);
        }

        public static Tweener DOMoveX (this Transform target, float endValue, float duration, bool snapping = false) {
            return On(DOTween.To(() => target.position.x, v => {
                Vector3 p = target.position;
                p.x = Snap(v, snapping);
                target.position = p;
            }, endValue, duration), target);
        }

        public static Tweener DOMoveY (this Transform target, float endValue, float duration, bool snapping = false) {
            return On(DOTween.To(() => target.position.y, v => {
                Vector3 p = target.position;
                p.y = Snap(v, snapping);
                target.position = p;
            }, endValue, duration), target);
        }

        public static Tweener DORotate (this Transform target, Vector3 endValue, float duration, RotateMode mode = RotateMode.Fast) {
            return On(DOTween.ToRotation(() => target.rotation, q => target.rotation = q, endValue, duration), target);
        }

        public static Tweener DOScale (this Transform target, Vector3 endValue, float duration) {
            return On(DOTween.To(() => target.localScale, v => target.localScale = v, endValue, duration), target);
        }

        public static Tweener DOScaleY (this Transform target, float endValue, float duration) {
            return On(DOTween.To(() => target.localScale.y, v => {
                Vector3 s = target.localScale;
                s.y = v;
                target.localScale = s;
            }, endValue, duration), target);
        }
    }

    public static class ShortcutExtensions46 {
        public static Tweener DOColor (this Graphic target, Color endValue, float duration) {
            Tweener t = DOTween.ToColor(() => target.color, c => target.color = c, endValue, duration);
            t.target = target;
            return t;
        }
    }

    public static class TweenExtensions {
        public static float Duration (this Tween t, bool includeLoops = true) {
            if(t == null) {
                return 0f;
            }
            return includeLoops ? t.Full : t.OneLoop;
        }

        // Stops the tween where it is, or first sends it to its end and calls OnComplete (not with infinite loops).
        public static void Kill (this Tween t, bool complete = false) {
            if(t == null || t.killed || t.nested) {
                return;
            }
            DOTween.Kill(t);
            if(complete && t.loops >= 0) {
                t.Render(t.Full);
                t.FireComplete();
            }
        }
    }

    public static class TweenSettingsExtensions {
        public static Sequence Append (this Sequence s, Tween t) { return s.Add(s.OneLoop, t); }

        public static Sequence Join (this Sequence s, Tween t) { return s.Add(s.LastAt, t); }

        public static Sequence Insert (this Sequence s, float atPosition, Tween t) { return s.Add(atPosition, t); }

        public static T OnComplete<T> (this T t, TweenCallback action) where T : Tween {
            if(t != null) {
                t.onComplete = action;
            }
            return t;
        }

        public static T SetDelay<T> (this T t, float delay) where T : Tween {
            if(t != null && !t.nested) {
                t.delay = delay;
            }
            return t;
        }

        public static T SetEase<T> (this T t, Ease ease) where T : Tween {
            if(t != null && !t.nested) {
                t.ease = ease;
            }
            return t;
        }

        public static T SetLoops<T> (this T t, int loops, LoopType loopType = LoopType.Restart) where T : Tween {
            if(t != null && !t.nested) {
                t.loops = loops < 0 ? -1 : Math.Max(loops, 1);
                t.loopType = loopType;
            }
            return t;
        }

        public static T SetRelative<T> (this T t) where T : Tween {
            if(t != null && !t.nested) {
                t.relative = true;
            }
            return t;
        }
    }
}
