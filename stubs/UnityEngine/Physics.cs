// Stand-in for Unity's Camera (real orthographic and perspective projection), Physics raycasts against box
// and sphere colliders, and Physics2D point tests against capsule colliders. Our own code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine {
    public class Camera : Behaviour {
        public bool orthographic = true;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        public float farClipPlane = 1000f;

        public static Camera main {
            get { return Engine.FindObjects<Camera>().FirstOrDefault(c => c.isActiveAndEnabled && c.tag == "MainCamera"); }
        }

        /// <summary>
        /// Aspect here always comes from Screen width over height and cannot be set, unlike Unity's
        /// Camera.aspect, which can be assigned and by default follows the camera's viewport rect.
        /// </summary>
        public float aspect { get { return (float) Screen.width / Screen.height; } }

        public Matrix4x4 worldToCameraMatrix {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        // Half the size of the view, in world units, at the given distance in front of the camera.
        Vector2 HalfExtents (float depth) {
            float half = orthographic ? orthographicSize : depth * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(half * aspect, half);
        }

        public Vector3 WorldToScreenPoint (Vector3 position) {
            Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfExtents(local.z);
            return new Vector3((local.x / half.x + 1f) * 0.5f * Screen.width, (local.y / half.y + 1f) * 0.5f * Screen.height, local.z);
        }

        public Vector3 ScreenToWorldPoint (Vector3 position) {
            Vector2 half = HalfExtents(position.z);
            Vector3 local = new Vector3((position.x / Screen.width * 2f - 1f) * half.x, (position.y / Screen.height * 2f - 1f) * half.y, position.z);
            return transform.position + transform.rotation * local;
        }

        public Ray ScreenPointToRay (Vector3 position) {
            if(orthographic) {
                Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
                return new Ray(near, transform.forward);
            }
            Vector3 through = ScreenToWorldPoint(new Vector3(position.x, position.y, 1f));
            return new Ray(transform.position, through - transform.position);
        }
    }

    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public struct RaycastHit {
        public Collider collider;
        public float distance;
        public Vector3 point;

        public Transform transform { get { return collider == null ? null : collider.transform; } }
    }

    public abstract class Collider : Component {
        public bool enabled = true;
        public Vector3 center;

        // The distance along the ray, in the collider's local space, where the ray enters its shape.
        internal abstract bool LocalRaycast (Ray local, out float distance);

        internal bool Raycast (Ray ray, float maxDistance, out RaycastHit hit) {
            hit = default(RaycastHit);
            Vector3 origin = transform.InverseTransformPoint(ray.origin) - center;
            Vector3 along = transform.InverseTransformPoint(ray.origin + ray.direction) - center - origin;
            if(!LocalRaycast(new Ray(origin, along), out float localDistance)) {
                return false;
            }
            Vector3 point = transform.TransformPoint(origin + center + along.normalized * localDistance);
            float distance = Vector3.Distance(ray.origin, point);
            if(distance > maxDistance) {
                return false;
            }
            hit = new RaycastHit { collider = this, distance = distance, point = point };
            return true;
        }
    }

    public class BoxCollider : Collider {
        public Vector3 size = Vector3.one;

        internal override bool LocalRaycast (Ray ray, out float distance) {
            float near = 0f, far = float.MaxValue;
            distance = 0f;
            for(int axis = 0; axis < 3; axis++) {
                float o = Axis(ray.origin, axis), d = Axis(ray.direction, axis), half = Axis(size, axis) * 0.5f;
                if(Mathf.Abs(d) < 1e-8f) {
                    if(o < -half || o > half) {
                        return false;
                    }
                    continue;
                }
                float t1 = (-half - o) / d, t2 = (half - o) / d;
                near = Mathf.Max(near, Mathf.Min(t1, t2));
                far = Mathf.Min(far, Mathf.Max(t1, t2));
                if(near > far) {
                    return false;
                }
            }
            // A ray that starts inside the box hits here at distance 0, while Unity's Physics
            // raycasts do not report a collider whose shape contains the ray origin.
            distance = near;
            return true;
        }

        static float Axis (Vector3 v, int axis) { return axis == 0 ? v.x : axis == 1 ? v.y : v.z; }
    }

    public class SphereCollider : Collider {
        public float radius = 0.5f;

        internal override bool LocalRaycast (Ray ray, out float distance) {
            float b = Vector3.Dot(ray.origin, ray.direction);
            float c = ray.origin.sqrMagnitude - radius * radius;
            float discriminant = b * b - c;
            // A ray that starts inside the sphere also hits here, at distance 0; Unity does not
            // report colliders that contain the ray origin.
            distance = Mathf.Max(0f, -b - Mathf.Sqrt(Mathf.Max(0f, discriminant)));
            return discriminant >= 0f && -b + Mathf.Sqrt(discriminant) >= 0f;
        }
    }

    public static class Physics {
        internal static IEnumerable<RaycastHit> Hits (Ray ray, float maxDistance, int layerMask) {
            foreach(Collider collider in Engine.FindObjects<Collider>()) {
                if(collider.enabled && (layerMask & (1 << collider.gameObject.layer)) != 0 && collider.Raycast(ray, maxDistance, out RaycastHit hit)) {
                    yield return hit;
                }
            }
        }

        /// <summary>
        /// queryTriggerInteraction is ignored here. In Unity it decides whether trigger colliders
        /// are hit.
        /// </summary>
        public static RaycastHit[] RaycastAll (Ray ray, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction) {
            return Hits(ray, maxDistance, layerMask).ToArray();
        }
    }

    public enum CapsuleDirection2D { Vertical, Horizontal }

    public abstract class Collider2D : Behaviour {
        public Vector2 offset;

        internal abstract bool ContainsLocal (Vector2 point);

        public bool OverlapPoint (Vector2 point) {
            return isActiveAndEnabled && ContainsLocal((Vector2) transform.InverseTransformPoint(point) - offset);
        }
    }

    public class CapsuleCollider2D : Collider2D {
        public Vector2 size = Vector2.one;
        public CapsuleDirection2D direction;

        internal override bool ContainsLocal (Vector2 p) {
            bool vertical = direction == CapsuleDirection2D.Vertical;
            float radius = (vertical ? size.x : size.y) * 0.5f;
            float half = Mathf.Max(0f, (vertical ? size.y : size.x) * 0.5f - radius);
            Vector2 axis = vertical ? new Vector2(0f, Mathf.Clamp(p.y, -half, half)) : new Vector2(Mathf.Clamp(p.x, -half, half), 0f);
            return (p - axis).sqrMagnitude <= radius * radius;
        }
    }

    public static class Physics2D {
        public static Collider2D[] OverlapPointAll (Vector2 point, int layerMask) {
            return Engine.FindObjects<Collider2D>().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && c.OverlapPoint(point)).ToArray();
        }
    }
}
