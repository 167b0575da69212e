// Stand-in for UnityEngine.UI: graphics that keep their colour and text, selectables with Unity's
// interactable rules (canvas groups included), buttons, toggles, sliders, dropdowns, input fields and a
// scroll rect that pans its content by dragging. Nothing is drawn; layout is what the scene gives.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine {
    public interface ICanvasRaycastFilter {
        bool IsRaycastLocationValid (Vector2 sp, Camera eventCamera);
    }

    public struct UIVertex {
        public Vector3 position;
        public Color32 color;
    }
}

namespace UnityEngine.UI {
    public class VertexHelper {
        internal readonly List<UIVertex> vertices = new List<UIVertex>();

        public void Clear () { vertices.Clear(); }

        public void AddUIVertexQuad (UIVertex[] verts) { vertices.AddRange(verts); }
    }

    [RequireComponent(typeof(RectTransform))]
    public class Graphic : UIBehaviour {
        [SerializeField] Color m_Color = Color.white;
        internal readonly VertexHelper mesh = new VertexHelper();

        public bool raycastTarget = true;

        public virtual Color color { get { return m_Color; } set { m_Color = value; } }

        // The alpha that CrossFadeAlpha last asked for; the fade itself is not drawn.
        public float crossFadeAlpha { get; private set; } = 1f;

        public RectTransform rectTransform { get { return (RectTransform) transform; } }

        public void CrossFadeAlpha (float alpha, float duration, bool ignoreTimeScale) { crossFadeAlpha = alpha; }

        protected override void OnEnable () { UpdateGeometry(); }

        protected virtual void OnPopulateMesh (VertexHelper vh) { vh.Clear(); }

        protected virtual void UpdateGeometry () { OnPopulateMesh(mesh); }
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Text : Graphic {
        [SerializeField] string m_Text = "";
        public int fontSize = 14;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }

        /// <summary>
        /// A fixed estimate of half the font size per character, so 10 characters at size 14 give
        /// 70. Unity measures the text as laid out with its font.
        /// </summary>
        public float preferredWidth { get { return text.Length * fontSize * 0.5f; } }
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler {
        [SerializeField] bool m_Interactable = true;

        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }

        public Animator animator { get { return GetComponent<Animator>(); } }

        /// <summary>
        /// Every CanvasGroup from here to the root counts; Unity stops climbing at a group marked
        /// ignoreParentGroups.
        /// </summary>
        public virtual bool IsInteractable () {
            for(Transform t = transform; t != null; t = t.parent) {
                CanvasGroup group = t.GetComponent<CanvasGroup>();
                if(group != null && !group.interactable) {
                    return false;
                }
            }
            return m_Interactable;
        }

        /// <summary>
        /// Any pointer button selects here; Unity's Selectable reacts only to the left button.
        /// </summary>
        public virtual void OnPointerDown (PointerEventData eventData) {
            if(IsInteractable() && EventSystem.current != null) {
                EventSystem.current.SetSelectedGameObject(gameObject);
            }
        }

        public virtual void OnPointerUp (PointerEventData eventData) {}

        public virtual void OnPointerEnter (PointerEventData eventData) {}

        public virtual void OnPointerExit (PointerEventData eventData) {}
    }

    public class Button : Selectable, IPointerClickHandler {
        [Serializable] public class ButtonClickedEvent : UnityEvent {}

        [SerializeField] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        public virtual void OnPointerClick (PointerEventData eventData) {
            if(eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) {
                onClick.Invoke();
            }
        }
    }

    public class Toggle : Selectable, IPointerClickHandler {
        [Serializable] public class ToggleEvent : UnityEvent<bool> {}

        [SerializeField] bool m_IsOn;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn {
            get { return m_IsOn; }
            set {
                if(m_IsOn != value) {
                    m_IsOn = value;
                    onValueChanged.Invoke(value);
                }
            }
        }

        /// <summary>
        /// Any pointer button flips the toggle here; Unity's Toggle reacts only to the left button.
        /// </summary>
        public virtual void OnPointerClick (PointerEventData eventData) {
            if(IsActive() && IsInteractable()) {
                isOn = !isOn;
            }
        }
    }

    public class Slider : Selectable {
        [Serializable] public class SliderEvent : UnityEvent<float> {}

        [SerializeField] float m_Value;

        public float minValue = 0f;
        public float maxValue = 1f;
        public SliderEvent onValueChanged = new SliderEvent();

        public virtual float value {
            get { return m_Value; }
            set {
                float clamped = Mathf.Clamp(value, minValue, maxValue);
                if(m_Value != clamped) {
                    m_Value = clamped;
                    onValueChanged.Invoke(clamped);
                }
            }
        }
    }

    public class Dropdown : Selectable {
        [Serializable] public class DropdownEvent : UnityEvent<int> {}

        [SerializeField] int m_Value;

        public DropdownEvent onValueChanged = new DropdownEvent();

        public int value {
            get { return m_Value; }
            set {
                if(m_Value != value) {
                    m_Value = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class InputField : Selectable {
        [Serializable] public class OnChangeEvent : UnityEvent<string> {}

        [SerializeField] string m_Text = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        public string text {
            get { return m_Text; }
            set {
                value = value ?? "";
                if(m_Text != value) {
                    m_Text = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    // Pans its content with the pointer while dragged; no inertia or elasticity is simulated.
    public class ScrollRect : UIBehaviour, IInitializePotentialDragHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler {
        Vector2 pointerStart, contentStart;
        bool dragging;

        public RectTransform content;
        public RectTransform viewport;
        public float scrollSensitivity = 1f;

        protected RectTransform viewRect { get { return viewport != null ? viewport : (RectTransform) transform; } }

        public float horizontalNormalizedPosition { get { return NormalizedPosition(0); } set { SetNormalizedPosition(value, 0); } }

        public float verticalNormalizedPosition { get { return NormalizedPosition(1); } set { SetNormalizedPosition(value, 1); } }

        float Hidden (int axis) { return content.rect.size[axis] * (axis == 0 ? content.localScale.x : content.localScale.y) - viewRect.rect.size[axis]; }

        float NormalizedPosition (int axis) {
            float hidden = Hidden(axis);
            return hidden <= 0f ? 0.5f : 0.5f - content.anchoredPosition[axis] / hidden;
        }

        void SetNormalizedPosition (float value, int axis) {
            Vector2 position = content.anchoredPosition;
            position[axis] = (0.5f - value) * Mathf.Max(0f, Hidden(axis));
            content.anchoredPosition = position;
        }

        public void StopMovement () {}

        public virtual void OnInitializePotentialDrag (PointerEventData eventData) {}

        public virtual void OnBeginDrag (PointerEventData eventData) {
            if(eventData.button != PointerEventData.InputButton.Left || !IsActive()) {
                return;
            }
            pointerStart = eventData.position;
            contentStart = content.anchoredPosition;
            dragging = true;
        }

        /// <summary>
        /// Moves the content by the pointer's raw screen delta. Unity first converts the pointer
        /// into the view rect's local space, so the two differ on a scaled canvas.
        /// </summary>
        public virtual void OnDrag (PointerEventData eventData) {
            if(dragging && eventData.button == PointerEventData.InputButton.Left && IsActive()) {
                content.anchoredPosition = contentStart + (eventData.position - pointerStart);
            }
        }

        public virtual void OnEndDrag (PointerEventData eventData) { dragging = false; }

        public virtual void OnScroll (PointerEventData data) {
            if(IsActive()) {
                Vector2 delta = data.scrollDelta;
                delta.y *= -1f;
                content.anchoredPosition += delta * scrollSensitivity;
            }
        }

        protected virtual void LateUpdate () {}
    }
}
