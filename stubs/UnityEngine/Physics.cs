// Stand-in for Unity's 2D and 3D physics: Physics2D, Collider2D, BoxCollider2D, CircleCollider2D, ContactFilter2D, RaycastHit2D, Rigidbody2D, Rigidbody, Collider, SphereCollider, Collision.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public partial class Collider2D : Behaviour
    {
        internal static readonly List<Collider2D> All = new List<Collider2D>();

        static Collider2D()
        {
            EngineHooks.FrameEnd += Physics2D.StepTriggers;
            EngineHooks.Reset += Physics2D.ResetTriggers;
        }

        public Collider2D()
        {
            All.Add(this);
        }

        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        public Bounds bounds
        {
            get
            {
                Shape s = GetShape();
                return new Bounds(s.Center, new Vector3(s.Half.x * 2f, s.Half.y * 2f, 0f));
            }
        }

        internal bool IsLive => this != null && enabled && gameObject != null && gameObject.activeInHierarchy;

        // The collider in world space: placed at the transform's position plus the scaled offset, rotation ignored.
        internal Shape GetShape()
        {
            Vector3 scale = Vector3.one;
            for (Transform t = transform; t != null; t = t.parent)
            {
                Vector3 l = t.localScale;
                scale = new Vector3(scale.x * l.x, scale.y * l.y, 1f);
            }
            scale = new Vector3(Mathf.Abs(scale.x), Mathf.Abs(scale.y), 1f);
            Vector3 p = transform.position;
            var center = new Vector2(p.x + offset.x * scale.x, p.y + offset.y * scale.y);
            return MakeShape(center, scale);
        }

        internal virtual Shape MakeShape(Vector2 center, Vector3 scale) => new Shape(center, Vector2.zero, false);
    }

    internal readonly struct Shape
    {
        public readonly Vector2 Center;
        // Half size of the axis-aligned box; for a circle both are the radius.
        public readonly Vector2 Half;
        public readonly bool Circle;

        public Shape(Vector2 center, Vector2 half, bool circle)
        {
            Center = center;
            Half = half;
            Circle = circle;
        }

        public float Radius => Half.x;
    }

    public partial class BoxCollider2D : Collider2D
    {
        public Vector2 size { get; set; } = Vector2.one;

        internal override Shape MakeShape(Vector2 center, Vector3 scale) =>
            new Shape(center, new Vector2(size.x * scale.x * 0.5f, size.y * scale.y * 0.5f), false);
    }

    public partial class CircleCollider2D : Collider2D
    {
        public float radius { get; set; } = 0.5f;

        internal override Shape MakeShape(Vector2 center, Vector3 scale)
        {
            float r = radius * Mathf.Max(scale.x, scale.y);
            return new Shape(center, new Vector2(r, r), true);
        }
    }

    public partial struct ContactFilter2D
    {
        public bool useTriggers;
        public bool useLayerMask;
        public LayerMask layerMask;
    }

    public partial struct RaycastHit2D
    {
        public Collider2D collider { get; internal set; }
        public Vector2 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static partial class Physics2D
    {
        // Every layer but Ignore Raycast (2), as Unity's default query mask.
        private const int DefaultLayers = ~(1 << 2);

        public static int OverlapCircle(Vector2 point, float radius, ContactFilter2D contactFilter, Collider2D[] results)
        {
            int mask = contactFilter.useLayerMask ? (int)contactFilter.layerMask : -1;
            return Fill(Query(s => CircleOverlaps(s, point, radius), mask, contactFilter.useTriggers), results);
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results)
        {
            return Fill(Query(s => CircleOverlaps(s, point, radius), DefaultLayers, true), results);
        }

        /// <summary>
        /// The angle argument is ignored here, so the query box stays axis-aligned, unlike Unity,
        /// which rotates the box by that angle.
        /// </summary>
        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle)
        {
            Vector2 half = size * 0.5f;
            return Query(s => BoxOverlaps(s, point, half), DefaultLayers, true).ToArray();
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction)
        {
            var hits = new List<RaycastHit2D>();
            if (direction == Vector2.zero)
            {
                foreach (var c in Query(s => ContainsPoint(s, origin), DefaultLayers, true))
                    hits.Add(new RaycastHit2D { collider = c, point = origin, distance = 0f });
                return hits.ToArray();
            }

            Vector2 dir = direction.normalized;
            foreach (var c in Query(_ => true, DefaultLayers, true))
            {
                if (RayDistance(c.GetShape(), origin, dir, out float d))
                    hits.Add(new RaycastHit2D { collider = c, point = origin + dir * d, distance = d });
            }
            hits.Sort((a, b) => a.distance.CompareTo(b.distance));
            return hits.ToArray();
        }

        private static List<Collider2D> Query(Func<Shape, bool> test, int layerMask, bool includeTriggers)
        {
            var found = new List<Collider2D>();
            foreach (var c in LiveColliders())
            {
                if (c.isTrigger && !includeTriggers) continue;
                if ((layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (test(c.GetShape())) found.Add(c);
            }
            return found;
        }

        private static int Fill(List<Collider2D> found, Collider2D[] results)
        {
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        private static List<Collider2D> LiveColliders()
        {
            Collider2D.All.RemoveAll(c => c == null);
            return Collider2D.All.FindAll(c => c.IsLive);
        }

        private static bool CircleOverlaps(Shape s, Vector2 center, float radius)
        {
            if (s.Circle)
                return (s.Center - center).sqrMagnitude <= (s.Radius + radius) * (s.Radius + radius);
            return BoxCircle(s.Center, s.Half, center, radius);
        }

        private static bool BoxOverlaps(Shape s, Vector2 center, Vector2 half)
        {
            if (s.Circle)
                return BoxCircle(center, half, s.Center, s.Radius);
            return Mathf.Abs(s.Center.x - center.x) <= s.Half.x + half.x && Mathf.Abs(s.Center.y - center.y) <= s.Half.y + half.y;
        }

        private static bool BoxCircle(Vector2 boxCenter, Vector2 half, Vector2 circleCenter, float radius)
        {
            float dx = Mathf.Max(Mathf.Abs(circleCenter.x - boxCenter.x) - half.x, 0f);
            float dy = Mathf.Max(Mathf.Abs(circleCenter.y - boxCenter.y) - half.y, 0f);
            return dx * dx + dy * dy <= radius * radius;
        }

        private static bool ContainsPoint(Shape s, Vector2 p) => CircleOverlaps(s, p, 0f);

        private static bool Overlap(Shape a, Shape b) =>
            b.Circle ? CircleOverlaps(a, b.Center, b.Radius) : BoxOverlaps(a, b.Center, b.Half);

        private static bool RayDistance(Shape s, Vector2 origin, Vector2 dir, out float distance)
        {
            distance = 0f;
            if (ContainsPoint(s, origin)) return true;
            if (s.Circle)
            {
                Vector2 m = origin - s.Center;
                float b = Vector2.Dot(m, dir);
                float disc = b * b - (m.sqrMagnitude - s.Radius * s.Radius);
                if (disc < 0f) return false;
                distance = -b - Mathf.Sqrt(disc);
                return distance >= 0f;
            }
            float tMin = 0f, tMax = float.PositiveInfinity;
            for (int axis = 0; axis < 2; axis++)
            {
                float o = axis == 0 ? origin.x : origin.y;
                float d = axis == 0 ? dir.x : dir.y;
                float c = axis == 0 ? s.Center.x : s.Center.y;
                float h = axis == 0 ? s.Half.x : s.Half.y;
                if (Mathf.Abs(d) < 1e-8f)
                {
                    if (o < c - h || o > c + h) return false;
                    continue;
                }
                float t1 = (c - h - o) / d, t2 = (c + h - o) / d;
                tMin = Mathf.Max(tMin, Mathf.Min(t1, t2));
                tMax = Mathf.Min(tMax, Mathf.Max(t1, t2));
                if (tMin > tMax) return false;
            }
            distance = tMin;
            return true;
        }

        // Trigger pairs that overlapped at the last step.
        private static readonly HashSet<(Collider2D, Collider2D)> touching = new HashSet<(Collider2D, Collider2D)>();

        internal static void ResetTriggers()
        {
            touching.Clear();
            Collider2D.All.Clear();
        }

        internal static void StepTriggers()
        {
            var live = LiveColliders();
            var shapes = new Shape[live.Count];
            var bodies = new Rigidbody2D[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                shapes[i] = live[i].GetShape();
                bodies[i] = live[i].GetComponentInParent<Rigidbody2D>();
            }

            var now = new HashSet<(Collider2D, Collider2D)>();
            for (int i = 0; i < live.Count; i++)
            {
                for (int j = i + 1; j < live.Count; j++)
                {
                    Collider2D a = live[i], b = live[j];
                    // Trigger pairs get messages here even when neither collider has a
                    // Rigidbody2D, unlike Unity, which needs one on at least one side; they are
                    // checked once per frame end rather than in the physics step, and no
                    // OnTriggerStay2D is ever sent.
                    if (!a.isTrigger && !b.isTrigger) continue;
                    if (a.gameObject == b.gameObject) continue;
                    if (bodies[i] != null && bodies[i] == bodies[j]) continue;
                    if (Overlap(shapes[i], shapes[j])) now.Add(Key(a, b));
                }
            }

            var exited = new List<(Collider2D, Collider2D)>();
            foreach (var pair in touching)
                if (!now.Contains(pair)) exited.Add(pair);
            var entered = new List<(Collider2D, Collider2D)>();
            foreach (var pair in now)
                if (!touching.Contains(pair)) entered.Add(pair);

            touching.Clear();
            touching.UnionWith(now);

            foreach (var (a, b) in exited)
            {
                Send(a, "OnTriggerExit2D", b);
                Send(b, "OnTriggerExit2D", a);
            }
            foreach (var (a, b) in entered)
            {
                // An earlier message may have switched off one of the pair.
                if (!a.IsLive || !b.IsLive) { touching.Remove((a, b)); continue; }
                Send(a, "OnTriggerEnter2D", b);
                Send(b, "OnTriggerEnter2D", a);
            }
        }

        private static (Collider2D, Collider2D) Key(Collider2D a, Collider2D b)
        {
            return a.GetInstanceID() < b.GetInstanceID() ? (a, b) : (b, a);
        }

        private static readonly Dictionary<(Type, string), MethodInfo> handlers = new Dictionary<(Type, string), MethodInfo>();

        // Sends the message to every MonoBehaviour on the collider's GameObject, disabled ones too, as Unity does.
        private static void Send(Collider2D target, string message, Collider2D other)
        {
            if (target == null || target.gameObject == null) return;
            foreach (var behaviour in target.gameObject.GetComponents<MonoBehaviour>())
            {
                if (behaviour == null) continue;
                MethodInfo method = FindHandler(behaviour.GetType(), message);
                if (method == null) continue;
                try
                {
                    method.Invoke(behaviour, new object[] { other });
                }
                catch (TargetInvocationException e)
                {
                    Debug.LogException(e.InnerException ?? e);
                }
            }
        }

        private static MethodInfo FindHandler(Type type, string message)
        {
            if (handlers.TryGetValue((type, message), out var cached)) return cached;
            MethodInfo found = null;
            for (Type t = type; t != null && found == null; t = t.BaseType)
            {
                found = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly,
                    null, new[] { typeof(Collider2D) }, null);
            }
            handlers[(type, message)] = found;
            return found;
        }
    }

    public enum RigidbodyType2D
    {
        Kinematic = 1
    }

    public partial class Rigidbody2D : Component
    {
        /// <summary>
        /// Nothing in this stub moves the body: velocity and angularVelocity only hold what is
        /// assigned, unlike Unity, whose physics step integrates them into the transform.
        /// </summary>
        public Vector2 velocity { get; set; }
        public float angularVelocity { get; set; }
        public RigidbodyType2D bodyType { get; set; }
    }

    public enum ForceMode
    {
        Force = 0
    }

    public enum RigidbodyConstraints
    {
        FreezeRotation = 112
    }

    public enum RigidbodyInterpolation
    {
        Interpolate = 1
    }

    public enum CollisionDetectionMode
    {
        Continuous = 1
    }

    public partial class Rigidbody : Component
    {
        // Unity's default fixed time step, over which a continuous force acts.
        private const float FixedStep = 0.02f;

        /// <summary>
        /// No physics step runs here, so gravity is never applied and velocity changes only by
        /// assignment or AddForce, unlike Unity, which simulates the body.
        /// </summary>
        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get; set; } = 1f;
        public bool useGravity { get; set; } = true;
        public RigidbodyConstraints constraints { get; set; }
        public RigidbodyInterpolation interpolation { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; }

        /// <summary>
        /// The mode argument is ignored and the change goes straight into velocity, always as a
        /// force over one 0.02 s step; Unity queues the force for the next physics step and treats
        /// each ForceMode differently.
        /// </summary>
        public void AddForce(Vector3 force, ForceMode mode)
        {
            velocity += force / mass * FixedStep;
        }
    }

    public partial class Collider : Component
    {
    }

    public partial class SphereCollider : Collider
    {
        public Vector3 center { get; set; }
        public float radius { get; set; } = 0.5f;
    }

    public partial class Collision
    {
        public GameObject gameObject { get; internal set; }
    }
}
