// Stand-in for Unity's 3-D physics (Collider, BoxCollider, SphereCollider, Rigidbody, Physics queries, RaycastHit, Bounds),
// written from the game's calls. Every collider is a world-space axis-aligned box or a sphere (the game rotates only
// about Z in 2-D, so rotation is ignored); rigidbodies fall and stop on solid colliders; trigger messages after each step.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal struct Shape
    {
        public Vector3 c, h;
        public float r;
        public bool sphere;
        public Vector3 min { get { return c - h; } }
        public Vector3 max { get { return c + h; } }
    }

    public class Collider : Component
    {
        [NonSerialized] internal readonly int id;
        [NonSerialized] private Rigidbody bodyCache;
        [NonSerialized] private int bodyFrame = -1, bodyVersion = -1;
        [NonSerialized] internal Shape shape;
        [NonSerialized] internal long shapeStamp = -1;
        [NonSerialized] internal Vector3 shapeCenter, shapeSize;
        public bool enabled { get; set; } = true;
        public bool isTrigger;

        internal Collider() { id = Physics.Register(this); }

        internal virtual Shape GetShape() { return new Shape { c = transform.position }; }

        public Rigidbody attachedRigidbody { get { return GetComponentInParent<Rigidbody>(); } }

        // attachedRigidbody looked up once a frame (and again after a Rigidbody is added): queries run often.
        internal Rigidbody body
        {
            get
            {
                if (bodyFrame != Engine.frameCount || bodyVersion != Physics.version)
                {
                    bodyCache = attachedRigidbody;
                    bodyFrame = Engine.frameCount;
                    bodyVersion = Physics.version;
                }
                return bodyCache is null || bodyCache.destroyed ? null : bodyCache;
            }
        }

        internal Vector3 WorldCenter(Vector3 center)
        {
            return center.x == 0f && center.y == 0f && center.z == 0f ? transform.position : transform.TransformPoint(center);
        }

        /// <summary>
        /// This stub computes the box even for a disabled collider or an inactive object; Unity
        /// returns empty bounds in those cases.
        /// </summary>
        public Bounds bounds
        {
            get { Shape s = GetShape(); return new Bounds(s.c, s.h * 2f); }
        }

        public Vector3 ClosestPointOnBounds(Vector3 position) { return Physics.Clamp(position, GetShape()); }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center;
        public Vector3 size = Vector3.one;

        // Centre through the transform, half extents |size * lossyScale| / 2 on the world axes.
        // Kept until the transforms above it or its centre and size change: queries run often.
        internal override Shape GetShape()
        {
            long stamp = transform.Stamp();
            if (stamp == shapeStamp && center.Equals(shapeCenter) && size.Equals(shapeSize)) return shape;
            Vector3 s = Vector3.Scale(size, transform.lossyScale) * 0.5f;
            shapeStamp = stamp;
            shapeCenter = center;
            shapeSize = size;
            return shape = new Shape { c = WorldCenter(center), h = new Vector3(Math.Abs(s.x), Math.Abs(s.y), Math.Abs(s.z)) };
        }
    }

    public class SphereCollider : Collider
    {
        public Vector3 center;
        public float radius = 0.5f;

        internal override Shape GetShape()
        {
            long stamp = transform.Stamp();
            if (stamp == shapeStamp && center.Equals(shapeCenter) && radius == shapeSize.x) return shape;
            Vector3 s = transform.lossyScale;
            float r = Math.Abs(radius) * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
            shapeStamp = stamp;
            shapeCenter = center;
            shapeSize = new Vector3(radius, 0f, 0f);
            return shape = new Shape { c = WorldCenter(center), h = new Vector3(r, r, r), r = r, sphere = true };
        }
    }

    /// <summary>
    /// This stub simulates only linear velocity under gravity; Unity's Rigidbody also has mass,
    /// drag, constraints and rotation.
    /// </summary>
    public class Rigidbody : Component
    {
        public bool isKinematic;
        public bool useGravity = true;
        public bool detectCollisions = true;
        public Vector3 velocity;

        public Rigidbody() { Physics.bodies.Add(this); Physics.version++; }

        // ForceMode.Force with a mass of 1.
        public void AddForce(Vector3 force)
        {
            if (!isKinematic) velocity += force * Time.fixedDeltaTime;
        }
    }

    /// <summary>
    /// Here a hit carries only point, normal, distance and collider; Unity's RaycastHit also gives
    /// transform, rigidbody and triangle data.
    /// </summary>
    public struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Collider collider { get; internal set; }
    }

    /// <summary>
    /// This stub offers only centre, extents, size, min, max and Expand(float); Unity's Bounds also
    /// has Contains, Intersects, Encapsulate and Expand(Vector3).
    /// </summary>
    public struct Bounds
    {
        public Vector3 center;
        public Vector3 extents;

        public Bounds(Vector3 center, Vector3 size) { this.center = center; extents = size * 0.5f; }

        public Vector3 size { get { return extents * 2f; } set { extents = value * 0.5f; } }
        public Vector3 min { get { return center - extents; } }
        public Vector3 max { get { return center + extents; } }

        public void Expand(float amount) { extents += Vector3.one * (amount * 0.5f); }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;
        const float Eps = 1e-4f;

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);

        static readonly List<Collider> colliders = new List<Collider>();
        internal static readonly List<Rigidbody> bodies = new List<Rigidbody>();
        static Dictionary<long, Pair> pairs = new Dictionary<long, Pair>();
        static int nextId;
        internal static int version;

        struct Pair { public Collider a, b; }

        struct Entry
        {
            public Collider c;
            public Rigidbody rb;
            public Shape s;
        }

        static Physics()
        {
            Engine.physicsStep += Step;
            Engine.reset += () => { colliders.Clear(); bodies.Clear(); pairs.Clear(); gravity = new Vector3(0f, -9.81f, 0f); };
        }

        internal static int Register(Collider c)
        {
            colliders.Add(c);
            return ++nextId;
        }

        // -- queries --

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            // Trigger colliders are always hit here; this stub does not offer Unity's
            // QueryTriggerInteraction argument or the queriesHitTriggers setting.
            return Cast(origin, Vector3.zero, 0f, direction, maxDistance, layerMask, out _);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, Vector3.zero, 0f, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool Linecast(Vector3 start, Vector3 end, out RaycastHit hitInfo, int layerMask = DefaultRaycastLayers)
        {
            Vector3 d = end - start;
            return Cast(start, Vector3.zero, 0f, d, d.magnitude, layerMask, out hitInfo);
        }

        /// <summary>
        /// The orientation argument is ignored in both BoxCast overloads, so the box stays aligned
        /// with the world axes; Unity rotates it by the quaternion.
        /// </summary>
        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(center, Abs(halfExtents), 0f, direction, maxDistance, layerMask, out _);
        }

        public static bool BoxCast(Vector3 center, Vector3 halfExtents, Vector3 direction, out RaycastHit hitInfo, Quaternion orientation, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(center, Abs(halfExtents), 0f, direction, maxDistance, layerMask, out hitInfo);
        }

        public static bool SphereCast(Vector3 origin, float radius, Vector3 direction, out RaycastHit hitInfo, float maxDistance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers)
        {
            return Cast(origin, new Vector3(radius, radius, radius), radius, direction, maxDistance, layerMask, out hitInfo);
        }

        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers)
        {
            var found = new List<Collider>();
            foreach (Collider c in colliders)
            {
                if (!Usable(c, layerMask)) continue;
                Shape s = c.GetShape();
                bool touch = s.sphere
                    ? (position - s.c).sqrMagnitude <= (radius + s.r) * (radius + s.r)
                    : (position - Clamp(position, s)).sqrMagnitude <= radius * radius;
                if (touch) found.Add(c);
            }
            return found.ToArray();
        }

        static bool Usable(Collider c, int mask)
        {
            if (c.destroyed || !c.enabled || (mask & (1 << c.gameObject.layer)) == 0 || !c.gameObject.activeInHierarchy) return false;
            Rigidbody rb = c.body;
            return rb is null || rb.detectCollisions;
        }

        // A ray (half = 0), box (half extents) or sphere (radius, half = radius) swept along the direction; the nearest
        // collider wins, colliders overlapping the shape at the start are skipped. Box targets are grown by the half
        // extents (a sphere's corners are approximated by a box); a box sweep sees a sphere target as its box.
        static bool Cast(Vector3 origin, Vector3 half, float radius, Vector3 direction, float maxDistance, int mask, out RaycastHit hit)
        {
            hit = default(RaycastHit);
            Vector3 dir = direction.normalized;
            if (dir == Vector3.zero) return false;
            bool boxMover = radius == 0f && half != Vector3.zero;
            float best = float.PositiveInfinity;
            foreach (Collider c in colliders)
            {
                if (!Usable(c, mask)) continue;
                Shape s = c.GetShape();
                float t;
                Vector3 normal;
                if (s.sphere && !boxMover)
                {
                    float r = s.r + radius;
                    Vector3 oc = origin - s.c;
                    float cc = oc.sqrMagnitude - r * r;
                    if (oc.magnitude < r - Eps) continue;
                    float b = Vector3.Dot(oc, dir);
                    float disc = b * b - cc;
                    if (disc < 0f || b > 0f && cc > 0f) continue;
                    t = Math.Max(-b - (float)Math.Sqrt(disc), 0f);
                    normal = (origin + dir * t - s.c).normalized;
                }
                else
                {
                    Vector3 h = s.h + half;
                    Vector3 d = origin - s.c;
                    if (Math.Abs(d.x) < h.x - Eps && Math.Abs(d.y) < h.y - Eps && Math.Abs(d.z) < h.z - Eps) continue;
                    if (!RayBox(origin, dir, s.c - h, s.c + h, out t, out normal)) continue;
                }
                if (t > maxDistance || t >= best) continue;
                best = t;
                Vector3 at = origin + dir * t;
                Vector3 point = radius == 0f && !boxMover ? at : s.sphere ? s.c + (at - s.c).normalized * s.r : Clamp(at, s);
                hit = new RaycastHit { point = point, normal = normal, distance = t, collider = c };
            }
            return hit.collider != null;
        }

        static bool RayBox(Vector3 o, Vector3 d, Vector3 min, Vector3 max, out float t, out Vector3 normal)
        {
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int axis = -1;
            t = 0f;
            normal = -d;
            for (int i = 0; i < 3; i++)
            {
                float oi = Get(o, i), di = Get(d, i), lo = Get(min, i), hi = Get(max, i);
                if (Math.Abs(di) < 1e-9f)
                {
                    if (oi < lo || oi > hi) return false;
                    continue;
                }
                float t1 = (lo - oi) / di, t2 = (hi - oi) / di;
                if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
                if (t1 > enter) { enter = t1; axis = i; }
                if (t2 < exit) exit = t2;
                if (enter > exit) return false;
            }
            if (exit < 0f) return false;
            t = Math.Max(enter, 0f);
            if (axis >= 0) normal = Set(Vector3.zero, axis, Get(d, axis) > 0f ? -1f : 1f);
            return true;
        }

        internal static Vector3 Clamp(Vector3 p, Shape s)
        {
            Vector3 lo = s.min, hi = s.max;
            return new Vector3(Math.Min(Math.Max(p.x, lo.x), hi.x), Math.Min(Math.Max(p.y, lo.y), hi.y), Math.Min(Math.Max(p.z, lo.z), hi.z));
        }

        static Vector3 Abs(Vector3 v) { return new Vector3(Math.Abs(v.x), Math.Abs(v.y), Math.Abs(v.z)); }

        static float Get(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }

        static Vector3 Set(Vector3 v, int i, float f)
        {
            if (i == 0) v.x = f; else if (i == 1) v.y = f; else v.z = f;
            return v;
        }

        // -- the physics step: rigidbodies, then triggers --

        static List<Entry> Snapshot()
        {
            var list = new List<Entry>();
            foreach (Collider c in colliders)
                if (Usable(c, AllLayers)) list.Add(new Entry { c = c, rb = c.body, s = c.GetShape() });
            return list;
        }

        /// <summary>
        /// This stub sends no OnCollisionEnter, OnCollisionStay or OnCollisionExit when a body
        /// meets a solid collider. It also has no layer collision matrix, so every layer blocks
        /// every other; Unity applies both.
        /// </summary>
        static void Step()
        {
            colliders.RemoveAll(c => c.destroyed);
            bodies.RemoveAll(b => b.destroyed);
            version++;
            List<Entry> solids = null;
            foreach (Rigidbody rb in bodies)
            {
                if (rb.isKinematic || !rb.gameObject.activeInHierarchy) continue;
                if (rb.useGravity) rb.velocity += gravity * Time.fixedDeltaTime;
                if (solids == null) solids = Snapshot();
                Move(rb, rb.velocity * Time.fixedDeltaTime, solids);
            }
            Triggers();
        }

        // Moves the body one axis at a time (y, x, z); a solid collider of another object in the way stops it at
        // contact and zeroes that velocity component. Colliders it already overlaps do not stop it.
        static void Move(Rigidbody rb, Vector3 delta, List<Entry> all)
        {
            bool any = false;
            Vector3 lo = Vector3.zero, hi = Vector3.zero;
            if (rb.detectCollisions)
                foreach (Entry e in all)
                {
                    if (e.c.isTrigger || !ReferenceEquals(e.rb, rb)) continue;
                    Vector3 mn = e.s.min, mx = e.s.max;
                    lo = any ? Vector3Min(lo, mn) : mn;
                    hi = any ? Vector3Max(hi, mx) : mx;
                    any = true;
                }
            Vector3 moved = Vector3.zero;
            if (!any) moved = delta;
            else
                foreach (int a in new[] { 1, 0, 2 })
                {
                    float m = Get(delta, a);
                    if (m == 0f) continue;
                    bool blocked = false;
                    foreach (Entry e in all)
                    {
                        if (e.c.isTrigger || ReferenceEquals(e.rb, rb) || !Across(lo, hi, e.s, a)) continue;
                        float gap = m < 0f ? Get(lo, a) - Get(e.s.max, a) : Get(e.s.min, a) - Get(hi, a);
                        if (gap < -Eps || gap >= Math.Abs(m)) continue;
                        m = Math.Sign(m) * Math.Max(gap, 0f);
                        blocked = true;
                    }
                    if (blocked) rb.velocity = Set(rb.velocity, a, 0f);
                    lo = Set(lo, a, Get(lo, a) + m);
                    hi = Set(hi, a, Get(hi, a) + m);
                    moved = Set(moved, a, m);
                }
            if (moved.Equals(Vector3.zero)) return;
            rb.transform.position += moved;
            for (int i = 0; i < all.Count; i++)
                if (ReferenceEquals(all[i].rb, rb))
                {
                    Entry e = all[i];
                    e.s.c += moved;
                    all[i] = e;
                }
        }

        static bool Across(Vector3 lo, Vector3 hi, Shape s, int axis)
        {
            for (int i = 0; i < 3; i++)
                if (i != axis && (Get(lo, i) >= Get(s.max, i) - Eps || Get(hi, i) <= Get(s.min, i) + Eps)) return false;
            return true;
        }

        static Vector3 Vector3Min(Vector3 a, Vector3 b) { return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }

        static Vector3 Vector3Max(Vector3 a, Vector3 b) { return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

        static bool Overlap(Shape a, Shape b)
        {
            if (a.sphere && b.sphere) return (a.c - b.c).sqrMagnitude <= (a.r + b.r) * (a.r + b.r);
            if (a.sphere) return (a.c - Clamp(a.c, b)).sqrMagnitude <= a.r * a.r;
            if (b.sphere) return (b.c - Clamp(b.c, a)).sqrMagnitude <= b.r * b.r;
            Vector3 d = a.c - b.c, h = a.h + b.h;
            return Math.Abs(d.x) <= h.x && Math.Abs(d.y) <= h.y && Math.Abs(d.z) <= h.z;
        }

        // Pairs with a trigger and a rigidbody (kinematic too) on at least one side. New overlaps send OnTriggerEnter,
        // ended ones OnTriggerExit, to each collider's object and to its rigidbody's object; a collider that was
        // disabled, destroyed or deactivated drops out without an exit.
        static void Triggers()
        {
            // This stub never sends OnTriggerStay, which Unity sends each physics step while a
            // pair overlaps. Trigger pairs here also ignore the layer collision matrix that Unity
            // applies.
            List<Entry> all = Snapshot();
            var now = new Dictionary<long, Pair>();
            var enters = new List<Pair>();
            for (int i = 0; i < all.Count; i++)
            {
                if (!all[i].c.isTrigger) continue;
                for (int j = 0; j < all.Count; j++)
                {
                    Entry a = all[i], b = all[j];
                    if (j == i || (b.c.isTrigger && j < i)) continue;
                    if (ReferenceEquals(a.rb, b.rb)) continue;
                    if (!Overlap(a.s, b.s)) continue;
                    var pair = a.c.id < b.c.id ? new Pair { a = a.c, b = b.c } : new Pair { a = b.c, b = a.c };
                    long key = ((long)pair.a.id << 32) | (uint)pair.b.id;
                    if (now.ContainsKey(key)) continue;
                    now[key] = pair;
                    if (!pairs.ContainsKey(key)) enters.Add(pair);
                }
            }
            var exits = new List<Pair>();
            foreach (var kv in pairs)
                if (!now.ContainsKey(kv.Key) && Usable(kv.Value.a, AllLayers) && Usable(kv.Value.b, AllLayers)) exits.Add(kv.Value);
            pairs = now;
            foreach (Pair p in exits) { Send(p.a, "OnTriggerExit", p.b); Send(p.b, "OnTriggerExit", p.a); }
            foreach (Pair p in enters) { Send(p.a, "OnTriggerEnter", p.b); Send(p.b, "OnTriggerEnter", p.a); }
        }

        static void Send(Collider self, string message, Collider other)
        {
            GameObject go = self.gameObject;
            Engine.SendMessage(go, message, other);
            Rigidbody rb = self.body;
            if (rb != null && rb.gameObject != go) Engine.SendMessage(rb.gameObject, message, other);
        }
    }
}
