// Stand-in for UnityEngine.Transform and RectTransform: a real transform hierarchy with local and world
// position, rotation and scale. Canvas layout is not computed: a RectTransform keeps what it is given, and a
// rect stretched between anchors takes its size from its parent's.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine {
    public class Transform : Component, IEnumerable {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public Vector3 localPosition { get { return localPos; } set { localPos = value; } }

        public Quaternion localRotation { get { return localRot; } set { localRot = value; } }

        public Vector3 localScale { get { return localScl; } set { localScl = value; } }

        public Vector3 localEulerAngles { get { return localRot.eulerAngles; } set { localRot = Quaternion.Euler(value); } }

        public Transform parent {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public Transform root { get { return parentTransform == null ? this : parentTransform.root; } }

        public int childCount { get { return children.Count; } }

        public Transform GetChild (int index) { return children[index]; }

        /// <summary>
        /// A root transform gives 0 here; Unity gives its place among its scene's root objects.
        /// </summary>
        public int GetSiblingIndex () { return parentTransform == null ? 0 : parentTransform.children.IndexOf(this); }

        public IEnumerator GetEnumerator () { return new List<Transform>(children).GetEnumerator(); }

        public void SetParent (Transform newParent, bool worldPositionStays = true) {
            if(newParent == parentTransform) {
                return;
            }
            Vector3 pos = position;
            Quaternion rot = rotation;
            Vector3 scale = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            gameObject.ownScene = gameObject.scene;
            if(parentTransform != null) {
                parentTransform.children.Remove(this);
            }
            parentTransform = newParent;
            if(newParent != null) {
                newParent.children.Add(this);
            }
            if(worldPositionStays) {
                position = pos;
                rotation = rot;
                Vector3 parentScale = newParent == null ? Vector3.one : newParent.lossyScale;
                localScl = new Vector3(Divide(scale.x, parentScale.x), Divide(scale.y, parentScale.y), Divide(scale.z, parentScale.z));
            }
            bool isActive = gameObject.activeInHierarchy;
            if(wasActive != isActive) {
                Engine.ActivationChanged(gameObject, isActive);
            }
        }

        static float Divide (float a, float b) { return b == 0f ? a : a / b; }

        public Matrix4x4 localToWorldMatrix {
            get {
                Matrix4x4 local = Matrix4x4.TRS(localPos, localRot, localScl);
                return parentTransform == null ? local : parentTransform.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

        public Vector3 position {
            get { return parentTransform == null ? localPos : parentTransform.TransformPoint(localPos); }
            set { localPos = parentTransform == null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation {
            get { return parentTransform == null ? localRot : parentTransform.rotation * localRot; }
            set { localRot = parentTransform == null ? value : Quaternion.Inverse(parentTransform.rotation) * value; }
        }

        public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }

        public Vector3 lossyScale {
            get {
                Vector3 parentScale = parentTransform == null ? Vector3.one : parentTransform.lossyScale;
                return Vector3.Scale(parentScale, localScl);
            }
        }

        public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

        public Vector3 up { get { return rotation * Vector3.up; } }

        public Vector3 right { get { return rotation * Vector3.right; } }

        public Vector3 TransformPoint (Vector3 point) { return localToWorldMatrix.MultiplyPoint3x4(point); }

        public Vector3 InverseTransformPoint (Vector3 point) { return worldToLocalMatrix.MultiplyPoint3x4(point); }

        public Vector3 TransformVector (Vector3 vector) { return localToWorldMatrix.MultiplyVector(vector); }

        public void LookAt (Vector3 worldPosition) { LookAt(worldPosition, Vector3.up); }

        public void LookAt (Vector3 worldPosition, Vector3 worldUp) {
            Vector3 direction = worldPosition - position;
            if(direction != Vector3.zero) {
                rotation = Quaternion.LookRotation(direction, worldUp);
            }
        }

        internal virtual void CopyValues (Transform other) {
            localPos = other.localPos;
            localRot = other.localRot;
            localScl = other.localScl;
        }

        internal void CopyFrom (Transform other) {
            CopyValues(other);
            parentTransform = other.parentTransform;
            children.AddRange(other.children);
            foreach(Transform child in children) {
                child.parentTransform = this;
            }
            if(parentTransform != null) {
                parentTransform.children[parentTransform.children.IndexOf(other)] = this;
            }
        }
    }

    public class RectTransform : Transform {
        public Vector2 anchorMin = new Vector2(0.5f, 0.5f);
        public Vector2 anchorMax = new Vector2(0.5f, 0.5f);
        public Vector2 pivot = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta = new Vector2(100f, 100f);

        /// <summary>
        /// Here these are simply localPosition's x and y. In Unity, anchoredPosition is the pivot's
        /// offset from the point the anchors mark in the parent, so it matches localPosition only
        /// in some layouts.
        /// </summary>
        public Vector2 anchoredPosition {
            get { return localPosition; }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Vector2 offsetMin {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set {
                Vector2 change = value - offsetMin;
                sizeDelta -= change;
                anchoredPosition += Vector2.Scale(change, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set {
                Vector2 change = value - offsetMax;
                sizeDelta += change;
                anchoredPosition += Vector2.Scale(change, pivot);
            }
        }

        // sizeDelta plus the part of the parent's rect between the anchors, as a stretched rect has it.
        public Rect rect {
            get {
                Vector2 size = sizeDelta + (parent is RectTransform p ? Vector2.Scale(p.rect.size, anchorMax - anchorMin) : Vector2.zero);
                return new Rect(-Vector2.Scale(size, pivot), size);
            }
        }

        internal override void CopyValues (Transform other) {
            base.CopyValues(other);
            if(other is RectTransform r) {
                anchorMin = r.anchorMin;
                anchorMax = r.anchorMax;
                pivot = r.pivot;
                sizeDelta = r.sizeDelta;
            }
        }

        // The rectangle on the screen, for a canvas that draws in screen space.
        internal Rect ScreenRect () {
            Vector3 min = TransformPoint(rect.min);
            Vector3 max = TransformPoint(rect.max);
            return new Rect(Mathf.Min(min.x, max.x), Mathf.Min(min.y, max.y), Mathf.Abs(max.x - min.x), Mathf.Abs(max.y - min.y));
        }
    }

    public static class RectTransformUtility {
        /// <summary>
        /// Gives back the screen point itself and true, whatever the rectangle and camera. Unity
        /// casts a ray from the camera through the point onto the rectangle's plane and returns
        /// false when it misses that plane.
        /// </summary>
        public static bool ScreenPointToWorldPointInRectangle (RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint) {
            worldPoint = screenPoint;
            return true;
        }
    }
}
