// Stand-in for Unity's physics queries (not the real engine): rays, sphere casts and capsule overlaps against the axis-aligned bounds of live box colliders.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Every collider joins a shared list when built; each query filters that list by layer,
    /// trigger rule and activity, then tests cached world bounds, so a rotated box counts as its
    /// axis-aligned enclosing box rather than the oriented box Unity tests.
    /// </summary>
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public partial struct LayerMask
    {
        static readonly Dictionary<string, int> Layers = new Dictionary<string, int>
        {
            ["Default"] = 0, ["TransparentFX"] = 1, ["Ignore Raycast"] = 2, ["Water"] = 4, ["UI"] = 5
        };
        static int _next = 8;

        // Names beyond Unity's built-in ones get the next free layer on first use.
        public static int NameToLayer(string name)
        {
            lock (Layers)
            {
                // An unknown name gets a new layer instead of Unity's -1, and once layers 8 to 31
                // are used up it gives 0, the Default layer.
                if (!Layers.TryGetValue(name, out var layer) && _next < 32) Layers[name] = layer = _next++;
                return layer;
            }
        }

        public static int GetMask(params string[] names)
        {
            int mask = 0;
            foreach (var n in names) mask |= 1 << NameToLayer(n);
            return mask;
        }
    }

    public partial struct RaycastHit
    {
        public Vector3 point, normal;
        public float distance;
        public Collider collider;
    }

    public partial class Rigidbody : Component { }

    public abstract partial class Collider : Component
    {
        internal static readonly List<Collider> All = new List<Collider>();
        public bool enabled = true;
        public bool isTrigger;
        protected Collider() { lock (All) All.Add(this); }
        public abstract Bounds bounds { get; }
        int _boundsVersion = -1;
        Bounds _worldBounds;
        internal Bounds CachedBounds()
        {
            if (_boundsVersion != Transform.Version) { _worldBounds = bounds; _boundsVersion = Transform.Version; }
            return _worldBounds;
        }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>(true);
        // Queries treat a collider as its world bounds, so the closest point is taken on them.
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);
        internal override void OnDestroyObject() { lock (All) All.Remove(this); base.OnDestroyObject(); }
    }

    public partial class BoxCollider : Collider
    {
        Vector3 _center, _size = Vector3.one;
        public Vector3 center { get => _center; set { _center = value; Transform.Version++; } }
        public Vector3 size { get => _size; set { _size = value; Transform.Version++; } }

        // The world-space box around the (possibly rotated and scaled) local box.
        public override Bounds bounds
        {
            get
            {
                var b = new Bounds(transform.TransformPoint(center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                    b.Encapsulate(transform.TransformPoint(center + Vector3.Scale(size * 0.5f,
                        new Vector3((i & 1) == 0 ? -1 : 1, (i & 2) == 0 ? -1 : 1, (i & 4) == 0 ? -1 : 1))));
                return b;
            }
        }
    }

    public static partial class Physics
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        [ThreadStatic] static List<(Collider, Bounds)> _candidates;

        static List<(Collider c, Bounds b)> Candidates(int mask, QueryTriggerInteraction q)
        {
            var list = _candidates ??= new List<(Collider, Bounds)>();
            list.Clear();
            // UseGlobal always includes triggers here, which matches Unity only while
            // Physics.queriesHitTriggers keeps its default of true.
            bool triggers = q == QueryTriggerInteraction.Collide || q == QueryTriggerInteraction.UseGlobal;
            lock (Collider.All)
                foreach (var c in Collider.All)
                    if (c && c.enabled && (triggers || !c.isTrigger) && (mask & (1 << c.gameObject.layer)) != 0 && c.gameObject.activeInHierarchy)
                        list.Add((c, c.CachedBounds()));
            return list;
        }

        static float Distance(Bounds b, Vector3 p) => (b.ClosestPoint(p) - p).magnitude;

        // Entry and exit of a ray through a box (slab test); false when it misses.
        static bool Slab(Bounds b, Vector3 o, Vector3 d, out float enter, out float exit, out int axis)
        {
            enter = float.NegativeInfinity; exit = float.PositiveInfinity; axis = 0;
            Vector3 min = b.min, max = b.max;
            for (int i = 0; i < 3; i++)
            {
                if (Math.Abs(d[i]) < 1e-9f) { if (o[i] < min[i] || o[i] > max[i]) return false; continue; }
                float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
                if (t1 > t2) (t1, t2) = (t2, t1);
                if (t1 > enter) { enter = t1; axis = i; }
                exit = Math.Min(exit, t2);
            }
            return enter <= exit;
        }

        static Vector3 Face(int axis, Vector3 d) { var n = Vector3.zero; n[axis] = d[axis] > 0 ? -1f : 1f; return n; }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            var d = direction.normalized;
            float best = float.PositiveInfinity;
            foreach (var (c, b) in Candidates(layerMask, queryTriggerInteraction))
                // A ray starting inside a box does not hit it.
                if (Slab(b, origin, d, out var enter, out _, out var axis) && enter >= 0f && enter <= maxDistance && enter < best)
                {
                    best = enter;
                    hitInfo = new RaycastHit { point = origin + d * enter, normal = Face(axis, d), distance = enter, collider = c };
                }
            return hitInfo.collider != null;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal) =>
            Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);

        // Boxes the swept sphere touches; those it overlaps at the start come back at distance 0, point zero, as in Unity.
        public static int SphereCastNonAlloc(Vector3 origin, float radius, Vector3 direction, RaycastHit[] results, float maxDistance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            var d = direction.normalized;
            int count = 0;
            foreach (var (c, b) in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                if (Distance(b, origin) <= radius) { results[count++] = new RaycastHit { point = Vector3.zero, normal = -d, distance = 0f, collider = c }; continue; }
                var grown = b; grown.Expand(radius * 2f);
                if (!Slab(grown, origin, d, out var enter, out var exit, out _) || exit < 0f || enter > maxDistance) continue;
                // The distance to the box along the ray is convex: find its lowest point, then the first touch before it.
                float lo = Math.Max(enter, 0f), hi = Math.Min(exit, maxDistance);
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Distance(b, origin + d * m1) < Distance(b, origin + d * m2)) hi = m2; else lo = m1;
                }
                if (Distance(b, origin + d * lo) > radius + 1e-4f) continue;
                float a = Math.Max(enter, 0f), z = lo;
                for (int i = 0; i < 30; i++) { float m = (a + z) / 2f; if (Distance(b, origin + d * m) > radius) a = m; else z = m; }
                var centre = origin + d * z;
                var touch = b.ClosestPoint(centre);
                results[count++] = new RaycastHit { point = touch, normal = (centre - touch).normalized, distance = z, collider = c };
            }
            return count;
        }

        public static int OverlapCapsuleNonAlloc(Vector3 point0, Vector3 point1, float radius, Collider[] results,
            int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            int count = 0;
            foreach (var (c, b) in Candidates(layerMask, queryTriggerInteraction))
            {
                if (count >= results.Length) break;
                float lo = 0f, hi = 1f;
                for (int i = 0; i < 40; i++)
                {
                    float m1 = lo + (hi - lo) / 3f, m2 = hi - (hi - lo) / 3f;
                    if (Distance(b, Vector3.Lerp(point0, point1, m1)) < Distance(b, Vector3.Lerp(point0, point1, m2))) hi = m2; else lo = m1;
                }
                if (Distance(b, Vector3.Lerp(point0, point1, lo)) <= radius) results[count++] = c;
            }
            return count;
        }
    }
}
