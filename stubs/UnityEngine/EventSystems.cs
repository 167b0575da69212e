// Stand-in for UnityEngine.EventSystems: the EventSystem with a standalone input module's pointer handling
// (mouse and touches: enter, exit, down, up, click, drags and scroll), raycasts against screen-space UI
// graphics and, through a PhysicsRaycaster on a camera, against colliders. Our own code.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine.EventSystems {
    public interface IEventSystemHandler {}
    public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter (PointerEventData eventData); }
    public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit (PointerEventData eventData); }
    public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown (PointerEventData eventData); }
    public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp (PointerEventData eventData); }
    public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick (PointerEventData eventData); }
    public interface IInitializePotentialDragHandler : IEventSystemHandler { void OnInitializePotentialDrag (PointerEventData eventData); }
    public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag (PointerEventData eventData); }
    public interface IDragHandler : IEventSystemHandler { void OnDrag (PointerEventData eventData); }
    public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag (PointerEventData eventData); }
    public interface IScrollHandler : IEventSystemHandler { void OnScroll (PointerEventData eventData); }

    public struct RaycastResult {
        public GameObject gameObject;
        internal float distance;
        internal Vector3 worldPosition;
    }

    public class PointerEventData {
        public enum InputButton { Left = 0, Right = 1, Middle = 2 }

        /// <summary>
        /// The event system argument is ignored in this stub, whereas Unity's PointerEventData
        /// keeps it as the data's event system.
        /// </summary>
        public PointerEventData (EventSystem eventSystem) {}

        public InputButton button;
        public int pointerId;
        public Vector2 position;
        internal Vector2 delta;
        public Vector2 pressPosition;
        public Vector2 scrollDelta;
        public bool dragging;
        internal bool eligibleForClick;
        internal bool useDragThreshold = true;
        internal GameObject pointerEnter;
        internal GameObject pointerPress;
        internal GameObject pointerDrag;
        internal RaycastResult pointerCurrentRaycast;
    }

    public class UIBehaviour : MonoBehaviour {
        protected virtual void Awake () {}

        protected virtual void OnEnable () {}

        protected virtual void Start () {}

        protected virtual void OnDisable () {}

        protected virtual void OnDestroy () {}

        public virtual bool IsActive () { return isActiveAndEnabled; }
    }

    // Lets the EventSystem hit colliders seen by the camera it sits on.
    public class PhysicsRaycaster : MonoBehaviour {}

    public class EventSystem : UIBehaviour {
        readonly Dictionary<int, PointerEventData> pointers = new Dictionary<int, PointerEventData>();

        public int pixelDragThreshold = 10;

        public static EventSystem current { get; set; }

        /// <summary>
        /// Here the most recently enabled EventSystem becomes current. In Unity, enabled systems
        /// are kept in a list and current is the first of them unless it is set.
        /// </summary>
        protected override void OnEnable () { current = this; }

        protected override void OnDisable () {
            if(current == this) {
                current = null;
            }
        }

        /// <summary>
        /// This stub has an empty body, so nothing is selected and no select or deselect events are
        /// sent. Unity records the selection and notifies both the old and the new object.
        /// </summary>
        public void SetSelectedGameObject (GameObject selected) { }

        public void RaycastAll (PointerEventData eventData, List<RaycastResult> raycastResults) {
            raycastResults.Clear();
            // UI hits always come before physics hits here, and every raycast-target Graphic
            // counts without a GraphicRaycaster on its canvas. Unity needs that raycaster and
            // sorts all modules' results together by priority, sort order and distance.
            raycastResults.AddRange(UIHits(eventData.position));
            foreach(PhysicsRaycaster raycaster in FindObjectsOfType<PhysicsRaycaster>()) {
                Camera camera = raycaster.GetComponent<Camera>();
                if(raycaster.isActiveAndEnabled && camera != null && camera.isActiveAndEnabled) {
                    Ray ray = camera.ScreenPointToRay(eventData.position);
                    raycastResults.AddRange(Physics.Hits(ray, camera.farClipPlane, ~0).OrderBy(h => h.distance)
                        .Select(h => new RaycastResult { gameObject = h.collider.gameObject, distance = h.distance, worldPosition = h.point }));
                }
            }
        }

        static IEnumerable<RaycastResult> UIHits (Vector2 position) {
            List<Graphic> hit = new List<Graphic>();
            foreach(Graphic graphic in FindObjectsOfType<Graphic>()) {
                if(graphic.raycastTarget && graphic.isActiveAndEnabled && graphic.rectTransform.ScreenRect().Contains(position) && Reachable(graphic, position)) {
                    hit.Add(graphic);
                }
            }
            return hit.OrderByDescending(g => DrawOrder(g.transform)).Select(g => new RaycastResult { gameObject = g.gameObject });
        }

        static bool Reachable (Graphic graphic, Vector2 position) {
            for(Transform t = graphic.transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if(group != null && !group.blocksRaycasts) {
                    return false;
                }
                foreach(ICanvasRaycastFilter filter in t.GetComponents<ICanvasRaycastFilter>()) {
                    if(!(filter is Behaviour b) || b.isActiveAndEnabled) {
                        if(!filter.IsRaycastLocationValid(position, null)) {
                            return false;
                        }
                    }
                }
            }
            return true;
        }

        // Later siblings draw over earlier ones, and children over their parents.
        static string DrawOrder (Transform t) {
            string order = "";
            for(; t != null; t = t.parent) {
                order = t.GetSiblingIndex().ToString("D5") + "." + order;
            }
            return order;
        }

        GameObject FirstHit (Vector2 position) {
            List<RaycastResult> results = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = position }, results);
            return results.Count > 0 ? results[0].gameObject : null;
        }

        void Update () {
            if(Input.touchCount > 0 || pointers.Keys.Any(id => id >= 0)) {
                HashSet<int> seen = new HashSet<int>();
                foreach(Touch touch in Input.touches) {
                    seen.Add(touch.fingerId);
                    bool pressed = touch.phase == TouchPhase.Began;
                    bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
                    ProcessPointer(touch.fingerId, touch.position, pressed, released, Vector2.zero);
                }
                foreach(int lost in pointers.Keys.Where(id => id >= 0 && !seen.Contains(id)).ToArray()) {
                    ProcessPointer(lost, pointers[lost].position, false, true, Vector2.zero);
                }
            }
            else if(Input.mousePresent) {
                ProcessPointer(-1, Input.mousePosition, Input.GetMouseButtonDown(0), Input.GetMouseButtonUp(0), Input.mouseScrollDelta);
            }
        }

        void ProcessPointer (int id, Vector2 position, bool pressed, bool released, Vector2 scroll) {
            if(!pointers.TryGetValue(id, out PointerEventData data)) {
                pointers[id] = data = new PointerEventData(this) { pointerId = id, position = position };
            }
            data.delta = position - data.position;
            data.position = position;
            data.scrollDelta = scroll;
            // Every pointer is reported as the left button. Unity's standalone input module also
            // sends events for the right and middle mouse buttons.
            data.button = PointerEventData.InputButton.Left;
            GameObject hit = FirstHit(position);
            data.pointerCurrentRaycast = new RaycastResult { gameObject = hit };
            if(id < 0 || !released) {
                HandleEnterExit(data, hit);
            }
            if(pressed) {
                data.pressPosition = position;
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.pointerPress = ExecuteEvents.ExecuteHierarchy<IPointerDownHandler>(hit, data, (h, d) => h.OnPointerDown(d))
                    ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(hit);
                ExecuteEvents.Execute<IInitializePotentialDragHandler>(data.pointerDrag, data, (h, d) => h.OnInitializePotentialDrag(d));
            }
            else if(data.pointerDrag != null && !released) {
                if(!data.dragging && (!data.useDragThreshold || (position - data.pressPosition).sqrMagnitude >= pixelDragThreshold * pixelDragThreshold)) {
                    ExecuteEvents.Execute<IBeginDragHandler>(data.pointerDrag, data, (h, d) => h.OnBeginDrag(d));
                    data.dragging = true;
                    if(data.pointerPress != data.pointerDrag) {
                        ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, data, (h, d) => h.OnPointerUp(d));
                        data.eligibleForClick = false;
                        data.pointerPress = null;
                    }
                }
                if(data.dragging && data.delta.sqrMagnitude > 0f) {
                    ExecuteEvents.Execute<IDragHandler>(data.pointerDrag, data, (h, d) => h.OnDrag(d));
                }
            }
            if(released) {
                ExecuteEvents.Execute<IPointerUpHandler>(data.pointerPress, data, (h, d) => h.OnPointerUp(d));
                GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(hit);
                if(data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick) {
                    ExecuteEvents.Execute<IPointerClickHandler>(data.pointerPress, data, (h, d) => h.OnPointerClick(d));
                }
                // No drop event is sent on release. When a drag ends, Unity's input module also
                // calls OnDrop on the drop handler under the pointer.
                if(data.pointerDrag != null && data.dragging) {
                    ExecuteEvents.Execute<IEndDragHandler>(data.pointerDrag, data, (h, d) => h.OnEndDrag(d));
                }
                data.pointerPress = data.pointerDrag = null;
                data.dragging = data.eligibleForClick = false;
                if(id >= 0) {
                    HandleEnterExit(data, null);
                    pointers.Remove(id);
                }
            }
            if(scroll != Vector2.zero) {
                ExecuteEvents.ExecuteHierarchy<IScrollHandler>(hit, data, (h, d) => h.OnScroll(d));
            }
        }

        static List<GameObject> Chain (GameObject go) {
            List<GameObject> chain = new List<GameObject>();
            for(Transform t = go == null ? null : go.transform; t != null; t = t.parent) {
                chain.Add(t.gameObject);
            }
            return chain;
        }

        static void HandleEnterExit (PointerEventData data, GameObject hit) {
            if(data.pointerEnter == hit) {
                return;
            }
            List<GameObject> before = Chain(data.pointerEnter), after = Chain(hit);
            foreach(GameObject left in before.Where(g => !after.Contains(g))) {
                ExecuteEvents.Execute<IPointerExitHandler>(left, data, (h, d) => h.OnPointerExit(d));
            }
            data.pointerEnter = hit;
            foreach(GameObject entered in after.Where(g => !before.Contains(g))) {
                ExecuteEvents.Execute<IPointerEnterHandler>(entered, data, (h, d) => h.OnPointerEnter(d));
            }
        }
    }

    static class ExecuteEvents {
        static IEnumerable<T> Handlers<T> (GameObject go) {
            return go == null || go.destroyed ? Enumerable.Empty<T>() : go.GetComponents<T>().Where(h => !(h is Behaviour b) || b.isActiveAndEnabled);
        }

        public static bool Execute<T> (GameObject target, PointerEventData data, Action<T, PointerEventData> functor) {
            bool any = false;
            foreach(T handler in Handlers<T>(target).ToArray()) {
                functor(handler, data);
                any = true;
            }
            return any;
        }

        public static GameObject GetEventHandler<T> (GameObject root) {
            return Chain(root).FirstOrDefault(go => Handlers<T>(go).Any());
        }

        public static GameObject ExecuteHierarchy<T> (GameObject root, PointerEventData data, Action<T, PointerEventData> functor) {
            GameObject handler = GetEventHandler<T>(root);
            Execute(handler, data, functor);
            return handler;
        }

        static IEnumerable<GameObject> Chain (GameObject go) {
            for(Transform t = go == null ? null : go.transform; t != null; t = t.parent) {
                yield return t.gameObject;
            }
        }
    }
}
