// Part of the Unity engine stand-in: colliders, rigidbodies, the character controller and physics queries.
// Plain: they hold what is set and nothing collides; a raycast hits the enabled box colliders of its layers (taken as
// upright boxes, without their rotation), such as the ground a scene lays under its field.
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0, FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64
    }

    [Flags]
    public enum CollisionFlags { None = 0, Sides = 1, Above = 2, Below = 4 }

    public class Collider : Component
    {
        public bool enabled = true, isTrigger;
    }

    public class BoxCollider : Collider
    {
        public Vector3 center, size = Vector3.one;
    }

    public class Rigidbody : Component
    {
        public bool useGravity = true, isKinematic;
        public RigidbodyConstraints constraints;
    }

    // Move shifts the transform by the whole motion: nothing is in the way.
    public class CharacterController : Collider
    {
        public Vector3 velocity { get; private set; }
        public CollisionFlags Move(Vector3 motion)
        {
            transform.position += motion;
            velocity = Time.deltaTime > 0f ? motion / Time.deltaTime : Vector3.zero;
            return CollisionFlags.None;
        }
    }

    public class Collision
    {
        public Collider collider;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public class ControllerColliderHit
    {
        public Collider collider;
        public GameObject gameObject => collider != null ? collider.gameObject : null;
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            foreach (BoxCollider b in EngineLoop.SceneObjects(typeof(BoxCollider), false))
            {
                if (!b.enabled || (layerMask & (1 << b.gameObject.layer)) == 0) continue;
                Vector3 scale = b.transform.lossyScale, half = Vector3.Scale(b.size, scale) * 0.5f, c = b.transform.position + Vector3.Scale(b.center, scale);
                if (Enter(ray, c - half, c + half, out float t) && t <= maxDistance && (hitInfo.collider == null || t < hitInfo.distance))
                    hitInfo = new RaycastHit { point = ray.origin + ray.direction * t, distance = t, collider = b };
            }
            return hitInfo.collider != null;
        }

        // Where the ray enters the box (slab test), if it does ahead of its origin.
        static bool Enter(Ray ray, Vector3 min, Vector3 max, out float near)
        {
            near = 0f;
            float far = float.MaxValue;
            float[] o = { ray.origin.x, ray.origin.y, ray.origin.z }, d = { ray.direction.x, ray.direction.y, ray.direction.z };
            float[] lo = { min.x, min.y, min.z }, hi = { max.x, max.y, max.z };
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-8f) { if (o[i] < lo[i] || o[i] > hi[i]) return false; continue; }
                float t1 = (lo[i] - o[i]) / d[i], t2 = (hi[i] - o[i]) / d[i];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            return near <= far;
        }
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance, int layerMask) => new RaycastHit[0];
    }
}
