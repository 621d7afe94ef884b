// Stand-in for UnityEngine's physics: sphere and capsule colliders, a character controller on a flat
// floor at y = 0, ray and sphere casts, and trigger messages after each frame. Not Unity's code.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Transform transform => collider.transform;
    }

    public abstract class Collider : Component
    {
        [field: SerializeField] public bool isTrigger { get; set; }
        [field: SerializeField] public bool enabled { get; set; } = true;

        /// <summary>The shape as a segment swept by a sphere: a sphere is a segment of no length.</summary>
        internal abstract (Vector3 a, Vector3 b, float radius) Shape { get; }
        internal bool Live => enabled && gameObject.activeInHierarchy && gameObject.InScene;
    }

    public class SphereCollider : Collider
    {
        [field: SerializeField] public Vector3 center { get; set; }
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        internal override (Vector3, Vector3, float) Shape => (transform.TransformPoint(center), transform.TransformPoint(center), radius);
    }

    public class CharacterController : Collider
    {
        [field: SerializeField] public float radius { get; set; } = 0.5f;
        [field: SerializeField] public float height { get; set; } = 2f;
        [field: SerializeField] public Vector3 center { get; set; }
        public bool isGrounded { get; private set; }
        float fallSpeed;

        internal override (Vector3, Vector3, float) Shape
        {
            get
            {
                var middle = transform.TransformPoint(center);
                var half = Vector3.up * Math.Max(0, height / 2 - radius);
                return (middle - half, middle + half, radius);
            }
        }

        public void Move(Vector3 motion)
        {
            transform.position += motion;
            var bottom = transform.TransformPoint(center).y - height / 2;
            if (bottom < 0) transform.position -= Vector3.up * bottom;
            isGrounded = bottom <= 1e-4f;
        }

        /// <summary>Moves along x and z at the given speed; y is ignored and gravity is applied.</summary>
        public bool SimpleMove(Vector3 speed)
        {
            fallSpeed = isGrounded ? 0 : fallSpeed + Physics.gravity.y * Time.deltaTime;
            Move(new Vector3(speed.x, fallSpeed, speed.z) * Time.deltaTime);
            return isGrounded;
        }
    }

    public static class Physics
    {
        public static Vector3 gravity { get; set; } = new Vector3(0, -9.81f, 0);
        static readonly HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();

        static IEnumerable<Collider> Colliders() => Object.FindObjectsByType<Collider>(FindObjectsSortMode.None).Where(c => c.Live);

        static float SegmentDistance(Vector3 p, Vector3 a, Vector3 b)
        {
            var ab = b - a;
            var t = ab.sqrMagnitude < 1e-8f ? 0 : Mathf.Clamp(Vector3.Dot(p - a, ab) / ab.sqrMagnitude, 0, 1);
            return Vector3.Distance(p, a + ab * t);
        }

        /// <summary>The least of a function that is convex on [0, 1].</summary>
        static float Least(Func<float, float> f)
        {
            float low = 0, high = 1;
            for (var i = 0; i < 40; i++)
            {
                float m1 = low + (high - low) / 3, m2 = high - (high - low) / 3;
                if (f(m1) < f(m2)) high = m2;
                else low = m1;
            }
            return f((low + high) / 2);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity)
        {
            hitInfo = default;
            // Rays are cut at 1e5 units even when maxDistance is infinite, and each collider gets
            // at most 500 marching steps; Unity's raycast has neither limit.
            var best = Math.Min(maxDistance, 1e5f);
            foreach (var collider in Colliders())
            {
                var (a, b, radius) = collider.Shape;
                float Gap(float t) => SegmentDistance(ray.origin + ray.direction * t, a, b) - radius;
                if (Gap(0) <= 0) continue;
                float travelled = 0, gap;
                for (var i = 0; i < 500 && travelled < best && (gap = Gap(travelled)) > 1e-4f; i++) travelled += gap;
                if (travelled >= best || Gap(travelled) > 1e-3f) continue;
                best = travelled;
                hitInfo = new RaycastHit { collider = collider, distance = travelled, point = ray.origin + ray.direction * travelled };
            }
            return hitInfo.collider is not null;
        }

        public static RaycastHit[] SphereCastAll(Vector3 origin, float radius, Vector3 direction, float maxDistance = float.PositiveInfinity)
        {
            var d = direction.normalized;
            float RayDistance(Vector3 p) => Vector3.Distance(p, origin + d * Math.Min(maxDistance, Math.Max(0, Vector3.Dot(p - origin, d))));
            return Colliders().Where(c =>
                {
                    var (a, b, r) = c.Shape;
                    return Least(s => RayDistance(a + (b - a) * s)) <= r + radius;
                })
                .Select(c => new RaycastHit { collider = c, point = c.transform.position, distance = Vector3.Distance(origin, c.transform.position) })
                .ToArray();
        }

        /// <summary>Sends OnTriggerEnter and OnTriggerExit to both objects of each pair with a trigger.</summary>
        internal static void UpdateTriggers()
        {
            // Any live pair with a trigger counts here, while Unity also needs a Rigidbody or
            // CharacterController on one of the two; Unity also sends OnTriggerStay each physics
            // step, which this stub never sends.
            var colliders = Colliders().ToList();
            var now = new HashSet<(Collider, Collider)>();
            for (var i = 0; i < colliders.Count; i++)
                for (var j = i + 1; j < colliders.Count; j++)
                {
                    Collider first = colliders[i], second = colliders[j];
                    if (!first.isTrigger && !second.isTrigger || first.gameObject == second.gameObject) continue;
                    var (a1, b1, r1) = first.Shape;
                    var (a2, b2, r2) = second.Shape;
                    if (Least(s => SegmentDistance(a1 + (b1 - a1) * s, a2, b2)) <= r1 + r2) now.Add((first, second));
                }
            foreach (var pair in now.Where(p => !touching.Contains(p)).ToList()) Notify(pair, "OnTriggerEnter");
            foreach (var pair in touching.Where(p => !now.Contains(p) && p.Item1 && p.Item2).ToList()) Notify(pair, "OnTriggerExit");
            touching.Clear();
            touching.UnionWith(now);
        }

        static void Notify((Collider first, Collider second) pair, string message)
        {
            foreach (var b in pair.first.GetComponents<MonoBehaviour>()) Engine.Send(b, message, pair.second);
            foreach (var b in pair.second.GetComponents<MonoBehaviour>()) Engine.Send(b, message, pair.first);
        }
    }
}
