// Stand-in for the Unity engine's physics (UnityEngine), not the real engine: colliders as boxes and
// spheres in their own space, rays, the camera's ray, and the trigger messages of each physics step.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// The physics here is a simplified model, so where it departs from Unity the comments below
    /// say how.
    /// </summary>
    public struct Ray
    {
        public Vector3 origin;
        public Vector3 direction;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
            this.direction = direction * (1f / direction.magnitude);
        }
    }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public float distance { get; internal set; }
    }

    public class Camera : Behaviour
    {
        public static Camera main => Engine.SceneComponents<Camera>().FirstOrDefault(c => c.enabled && c.tag == "MainCamera");

        /// <summary>The player aims with the camera, so the ray runs along its forward direction.</summary>
        public Ray ScreenPointToRay(Vector3 position) { return new Ray(transform.position, transform.forward); }
    }

    public abstract class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }

        internal abstract bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance);
        internal abstract Vector3 LocalMin { get; }
        internal abstract Vector3 LocalMax { get; }

        /// <summary>Tests this collider alone; a ray that starts inside it does not hit it.</summary>
        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            if (!enabled || !gameObject.activeInHierarchy) return false;
            if (!LocalRaycast(transform.InverseTransformPoint(ray.origin), transform.InverseTransformVector(ray.direction), out float distance)
                || distance > maxDistance) return false;
            hitInfo = new RaycastHit { collider = this, distance = distance };
            return true;
        }

        internal static bool Overlaps((Vector3 min, Vector3 max) a, (Vector3 min, Vector3 max) b)
        {
            for (int axis = 0; axis < 3; axis++)
                if (a.max[axis] < b.min[axis] || b.max[axis] < a.min[axis]) return false;
            return true;
        }

        /// <summary>The world box around this collider.</summary>
        internal (Vector3 min, Vector3 max) Bounds()
        {
            var corners = Enumerable.Range(0, 8).Select(i => transform.TransformPoint(new Vector3(
                (i & 1) == 0 ? LocalMin.x : LocalMax.x, (i & 2) == 0 ? LocalMin.y : LocalMax.y, (i & 4) == 0 ? LocalMin.z : LocalMax.z))).ToList();
            return (new Vector3(corners.Min(c => c.x), corners.Min(c => c.y), corners.Min(c => c.z)),
                new Vector3(corners.Max(c => c.x), corners.Max(c => c.y), corners.Max(c => c.z)));
        }

        internal static bool BoxRaycast(Vector3 min, Vector3 max, Vector3 origin, Vector3 direction, out float distance)
        {
            float near = float.NegativeInfinity, far = float.PositiveInfinity;
            distance = 0;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(direction[axis]) < 1e-9f)
                {
                    if (origin[axis] < min[axis] || origin[axis] > max[axis]) return false;
                    continue;
                }
                float t1 = (min[axis] - origin[axis]) / direction[axis], t2 = (max[axis] - origin[axis]) / direction[axis];
                near = Math.Max(near, Math.Min(t1, t2));
                far = Math.Min(far, Math.Max(t1, t2));
            }
            distance = near;
            return near <= far && near >= 0;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = Vector3.one;
        internal override Vector3 LocalMin => center - size * 0.5f;
        internal override Vector3 LocalMax => center + size * 0.5f;

        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance)
        {
            return BoxRaycast(LocalMin, LocalMax, origin, direction, out distance);
        }
    }

    /// <summary>The mesh is blank, so the collider is the box of the size its placeholder gives.</summary>
    public class MeshCollider : BoxCollider
    {
    }

    public class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
        internal override Vector3 LocalMin => center - Vector3.one * radius;
        internal override Vector3 LocalMax => center + Vector3.one * radius;

        /// <summary>
        /// The ray is tested in the collider's own space, so a non-uniform scale stretches this
        /// sphere into an ellipsoid. Unity instead scales the radius by the largest axis of the
        /// scale and keeps a sphere.
        /// </summary>
        internal override bool LocalRaycast(Vector3 origin, Vector3 direction, out float distance)
        {
            Vector3 offset = origin - center;
            float a = Vector3.Dot(direction, direction), b = 2 * Vector3.Dot(direction, offset), c = Vector3.Dot(offset, offset) - radius * radius;
            float discriminant = b * b - 4 * a * c;
            distance = discriminant < 0 ? -1 : (-b - (float)Math.Sqrt(discriminant)) / (2 * a);
            return distance >= 0;
        }
    }

    public enum CollisionDetectionMode { Discrete, Continuous }

    public class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public CollisionDetectionMode collisionDetectionMode { get; set; }
    }

    public class ConfigurableJoint : Component
    {
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    public static class Physics
    {
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        internal static void Reset() { touching.Clear(); }

        /// <summary>The nearest enabled collider hit; trigger colliders let the ray pass.</summary>
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance)
        {
            hitInfo = default(RaycastHit);
            // Every trigger collider is skipped here. Unity raycasts hit triggers by default
            // (Physics.queriesHitTriggers is true).
            foreach (var collider in Engine.SceneComponents<Collider>().Where(c => !c.isTrigger))
                if (collider.Raycast(ray, out var hit, maxDistance) && (hitInfo.collider == null || hit.distance < hitInfo.distance))
                    hitInfo = hit;
            return hitInfo.collider != null;
        }

        /// <summary>
        /// Sends OnTriggerEnter, OnTriggerStay and OnTriggerExit to both objects of each trigger that
        /// overlaps another enabled collider. A collider switched off or destroyed leaves silently.
        /// </summary>
        internal static void Step()
        {
            // Pairs overlap when their world-aligned bounding boxes overlap, not their real
            // shapes, and neither collider needs a Rigidbody. Unity sends trigger messages only
            // when at least one collider of the pair has a Rigidbody.
            var colliders = Engine.SceneComponents<Collider>().Where(c => c.enabled).ToList();
            var bounds = colliders.Select(c => c.Bounds()).ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                    if ((colliders[i].isTrigger || colliders[j].isTrigger) && Collider.Overlaps(bounds[i], bounds[j]))
                        now.Add((colliders[i], colliders[j]));
            foreach (var pair in now)
                Message(pair, touching.Contains(pair) ? "OnTriggerStay" : "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && colliders.Contains(p.Item1) && colliders.Contains(p.Item2)))
                Message(pair, "OnTriggerExit");
            touching = now;
        }

        static void Message((Collider, Collider) pair, string message)
        {
            foreach (var behaviour in pair.Item1.gameObject.GetComponents<MonoBehaviour>()) Engine.Send(behaviour, message, pair.Item2);
            foreach (var behaviour in pair.Item2.gameObject.GetComponents<MonoBehaviour>()) Engine.Send(behaviour, message, pair.Item1);
        }
    }
}
