// Stand-in for the engine (UnityEngine): Physics2D queries (plain geometry), the fixed step and trigger/collision messages.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
    // Queries look at the colliders that are enabled on active objects, in the layer mask, not triggers when
    // queriesHitTriggers is false, with transform z within [minDepth, maxDepth]. Casts return hits nearest first; a
    // cast that starts inside a collider hits it at distance 0. Each fixed step (Engine.PhysicsStep) the rigidbodies move,
    // then pairs of overlapping colliders get their messages: OnTriggerEnter2D/Stay2D/Exit2D when at least one is a
    // trigger, OnCollisionEnter2D/Stay2D/Exit2D when neither is and one has a Dynamic rigidbody. Colliders on the same
    // object or the same rigidbody, pairs given to IgnoreCollision and pairs of layers that ignore each other
    // (IgnoreLayerCollision, the project's layer collision matrix) get none. Messages reach every MonoBehaviour of
    // the collider's object and of its rigidbody's object, at any access level.
    public static class Physics2D
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = -1;

        private static readonly Vector2 DefaultGravity = new Vector2(0f, -9.81f);

        public static Vector2 gravity { get; set; }
        public static bool queriesHitTriggers { get; set; }
        public static bool queriesStartInColliders { get; set; }
        // False: a pair whose collider was disabled or deactivated gets no exit message.
        public static bool callbacksOnDisable { get; set; }

        private static readonly List<Collider2D> _colliders = new List<Collider2D>();
        private static readonly List<Rigidbody2D> _bodies = new List<Rigidbody2D>();
        private static readonly HashSet<Pair> _ignored = new HashSet<Pair>();
        private static readonly HashSet<int> _ignoredLayers = new HashSet<int>();
        private static Dictionary<Pair, bool> _contacts = new Dictionary<Pair, bool>();

        static Physics2D()
        {
            Defaults();
            Engine.PhysicsStep += Step;
            Engine.Resetting += () =>
            {
                _colliders.Clear(); _bodies.Clear(); _ignored.Clear(); _ignoredLayers.Clear(); _contacts.Clear();
                Defaults();
            };
        }

        private static void Defaults()
        {
            gravity = DefaultGravity;
            queriesHitTriggers = true;
            queriesStartInColliders = true;
            callbacksOnDisable = true;
        }

        internal static void Add(Collider2D c) { if (!_colliders.Contains(c)) _colliders.Add(c); }
        internal static void Remove(Collider2D c) { _colliders.Remove(c); }
        internal static void Add(Rigidbody2D b) { if (!_bodies.Contains(b)) _bodies.Add(b); }
        internal static void Remove(Rigidbody2D b) { _bodies.Remove(b); }

        // ---- collision filtering ----
        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore = true)
        {
            var p = new Pair(collider1, collider2);
            if (ignore) _ignored.Add(p); else _ignored.Remove(p);
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            return _ignored.Contains(new Pair(collider1, collider2));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore = true)
        {
            // Any ints form a key here, with no range check: layers 3 and 8 give 3 * 32 + 8 = 104
            // in either order. Unity throws ArgumentOutOfRangeException for a layer outside 0 to
            // 31.
            int key = Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2);
            if (ignore) _ignoredLayers.Add(key); else _ignoredLayers.Remove(key);
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            // This uses the same key as IgnoreLayerCollision and likewise has no range check.
            // Unity throws for layers outside 0 to 31.
            return _ignoredLayers.Contains(Math.Min(layer1, layer2) * 32 + Math.Max(layer1, layer2));
        }

        // ---- overlaps ----
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            // When several colliders match, this returns the first in the order they were enabled,
            // not the one nearest in depth. Unity returns the overlapping collider with the lowest
            // z.
            return First(Overlap(c => c.OverlapPoint(point), layerMask, minDepth, maxDepth));
        }

        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlap(c => c.OverlapPoint(point), layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapPointNonAlloc(Vector2 point, Collider2D[] results, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Overlap(c => c.OverlapPoint(point), layerMask, minDepth, maxDepth), results);
        }

        public static Collider2D OverlapCircle(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return First(Overlap(c => c.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth));
        }

        public static Collider2D[] OverlapCircleAll(Vector2 point, float radius, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Overlap(c => c.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapCircleNonAlloc(Vector2 point, float radius, Collider2D[] results,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Overlap(c => c.OverlapsCircle(point, radius), layerMask, minDepth, maxDepth), results);
        }

        // The box is taken by its axis-aligned bounds when angle is not 0.
        public static Collider2D OverlapBox(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Vector2 h = BoxHalf(size, angle);
            return OverlapArea(point - h, point + h, layerMask, minDepth, maxDepth);
        }

        public static Collider2D[] OverlapBoxAll(Vector2 point, Vector2 size, float angle, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Vector2 h = BoxHalf(size, angle);
            return OverlapAreaAll(point - h, point + h, layerMask, minDepth, maxDepth);
        }

        public static int OverlapBoxNonAlloc(Vector2 point, Vector2 size, float angle, Collider2D[] results,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            Vector2 h = BoxHalf(size, angle);
            return OverlapAreaNonAlloc(point - h, point + h, results, layerMask, minDepth, maxDepth);
        }

        public static Collider2D OverlapArea(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            // OverlapArea and OverlapBox also return the first match in enable order, where Unity
            // picks the lowest z.
            return First(Area(pointA, pointB, layerMask, minDepth, maxDepth));
        }

        public static Collider2D[] OverlapAreaAll(Vector2 pointA, Vector2 pointB, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Area(pointA, pointB, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int OverlapAreaNonAlloc(Vector2 pointA, Vector2 pointB, Collider2D[] results,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Area(pointA, pointB, layerMask, minDepth, maxDepth), results);
        }

        // ---- casts ----
        public static RaycastHit2D Raycast(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return First(Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] RaycastAll(Vector2 origin, Vector2 direction, float distance = float.PositiveInfinity,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int RaycastNonAlloc(Vector2 origin, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Cast(origin, 0f, direction, distance, layerMask, minDepth, maxDepth), results);
        }

        public static RaycastHit2D Linecast(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return First(Cast(start, 0f, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] LinecastAll(Vector2 start, Vector2 end, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(start, 0f, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int LinecastNonAlloc(Vector2 start, Vector2 end, RaycastHit2D[] results,
            int layerMask = DefaultRaycastLayers, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Cast(start, 0f, end - start, (end - start).magnitude, layerMask, minDepth, maxDepth), results);
        }

        public static RaycastHit2D CircleCast(Vector2 origin, float radius, Vector2 direction,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return First(Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth));
        }

        public static RaycastHit2D[] CircleCastAll(Vector2 origin, float radius, Vector2 direction,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth).ToArray();
        }

        public static int CircleCastNonAlloc(Vector2 origin, float radius, Vector2 direction, RaycastHit2D[] results,
            float distance = float.PositiveInfinity, int layerMask = DefaultRaycastLayers,
            float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Fill(Cast(origin, radius, direction, distance, layerMask, minDepth, maxDepth), results);
        }

        // ---- geometry ----
        private static bool Candidate(Collider2D c, int layerMask, float minDepth, float maxDepth)
        {
            // Only the collider's own enabled state and its object's activity count here. A
            // collider whose Rigidbody2D has simulated turned off is still found, while Unity
            // leaves such colliders out of queries.
            if (!c.Live) return false;
            if ((layerMask & (1 << c.gameObject.layer)) == 0) return false;
            if (c.isTrigger && !queriesHitTriggers) return false;
            float z = c.transform.position.z;
            return z >= minDepth && z <= maxDepth;
        }

        private static List<Collider2D> Overlap(Func<Collider2D, bool> test, int layerMask, float minDepth, float maxDepth)
        {
            var found = new List<Collider2D>();
            foreach (Collider2D c in _colliders.ToArray())
                if (Candidate(c, layerMask, minDepth, maxDepth) && test(c)) found.Add(c);
            return found;
        }

        private static List<Collider2D> Area(Vector2 a, Vector2 b, int layerMask, float minDepth, float maxDepth)
        {
            Vector2 min = Vector2.Min(a, b), max = Vector2.Max(a, b);
            return Overlap(c => c.OverlapsBox(min, max), layerMask, minDepth, maxDepth);
        }

        private static Vector2 BoxHalf(Vector2 size, float angle)
        {
            float rad = angle * Mathf.Deg2Rad, cos = Mathf.Abs(Mathf.Cos(rad)), sin = Mathf.Abs(Mathf.Sin(rad));
            return new Vector2(size.x * cos + size.y * sin, size.x * sin + size.y * cos) * 0.5f;
        }

        private static List<RaycastHit2D> Cast(Vector2 origin, float radius, Vector2 direction, float distance,
            int layerMask, float minDepth, float maxDepth)
        {
            var hits = new List<RaycastHit2D>();
            Vector2 dir = direction.normalized;
            if (distance < 0f) distance = 0f;
            foreach (Collider2D c in _colliders.ToArray())
            {
                if (!Candidate(c, layerMask, minDepth, maxDepth)) continue;
                RaycastHit2D hit;
                if (CastOne(c, origin, radius, dir, distance, out hit)) hits.Add(hit);
            }
            hits.Sort((x, y) => x.distance.CompareTo(y.distance));
            return hits;
        }

        // A circle of radius r (0: a ray) swept from o along unit d up to maxDistance against one collider.
        private static bool CastOne(Collider2D c, Vector2 o, float r, Vector2 d, float maxDistance, out RaycastHit2D hit)
        {
            hit = new RaycastHit2D();
            float t;
            Vector2 normal;
            if (c.ClosestDistance(o) <= r)
            {
                if (!queriesStartInColliders) return false;
                Vector2 q = c.ClosestPoint(o);
                Vector2 away = o - q;
                hit = Hit(c, r > 0f ? q : o, away.sqrMagnitude > 0f && r > 0f ? away.normalized : -d, o, 0f, maxDistance);
                return true;
            }
            if (d.sqrMagnitude == 0f) return false;
            Vector2 center = c.Center;
            if (c.IsCircle)
            {
                if (!RayCircle(o, d, center, c.WorldRadius + r, out t)) return false;
                normal = (o + d * t - center).normalized;
            }
            else
            {
                Vector2 h = c.HalfExtents;
                Vector2 min = center - h - new Vector2(r, r), max = center + h + new Vector2(r, r);
                if (!RayBox(o, d, min, max, out t, out normal)) return false;
                Vector2 p = o + d * t;
                if (r > 0f)
                {
                    bool outX = p.x < center.x - h.x || p.x > center.x + h.x;
                    bool outY = p.y < center.y - h.y || p.y > center.y + h.y;
                    if (outX && outY)
                    {
                        var corner = new Vector2(p.x < center.x ? center.x - h.x : center.x + h.x,
                            p.y < center.y ? center.y - h.y : center.y + h.y);
                        if (!RayCircle(o, d, corner, r, out t)) return false;
                        normal = (o + d * t - corner).normalized;
                    }
                }
            }
            if (t > maxDistance) return false;
            Vector2 centroid = o + d * t;
            hit = Hit(c, centroid - normal * r, normal, centroid, t, maxDistance);
            return true;
        }

        private static RaycastHit2D Hit(Collider2D c, Vector2 point, Vector2 normal, Vector2 centroid, float t, float maxDistance)
        {
            var hit = new RaycastHit2D();
            hit.collider = c;
            hit.point = point;
            hit.normal = normal;
            hit.centroid = centroid;
            hit.distance = t;
            hit.fraction = maxDistance > 0f && !float.IsInfinity(maxDistance) ? t / maxDistance : 0f;
            return hit;
        }

        private static bool RayCircle(Vector2 o, Vector2 d, Vector2 center, float radius, out float t)
        {
            Vector2 f = o - center;
            float b = Vector2.Dot(f, d), cc = Vector2.Dot(f, f) - radius * radius, disc = b * b - cc;
            t = 0f;
            if (disc < 0f) return false;
            t = -b - Mathf.Sqrt(disc);
            if (t < 0f) t = 0f;
            return -b + Mathf.Sqrt(disc) >= 0f;
        }

        private static bool RayBox(Vector2 o, Vector2 d, Vector2 min, Vector2 max, out float t, out Vector2 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            normal = Vector2.zero;
            t = 0f;
            for (int axis = 0; axis < 2; axis++)
            {
                float oa = axis == 0 ? o.x : o.y, da = axis == 0 ? d.x : d.y;
                float lo = axis == 0 ? min.x : min.y, hi = axis == 0 ? max.x : max.y;
                if (da == 0f)
                {
                    if (oa < lo || oa > hi) return false;
                    continue;
                }
                float t1 = (lo - oa) / da, t2 = (hi - oa) / da;
                float n = -1f;
                if (t1 > t2) { float s = t1; t1 = t2; t2 = s; n = 1f; }
                if (t1 > tmin)
                {
                    tmin = t1;
                    normal = axis == 0 ? new Vector2(n, 0f) : new Vector2(0f, n);
                }
                tmax = Mathf.Min(tmax, t2);
            }
            if (tmin > tmax || tmax < 0f) return false;
            t = Mathf.Max(tmin, 0f);
            return true;
        }

        private static T First<T>(List<T> list) { return list.Count > 0 ? list[0] : default(T); }

        private static int Fill<T>(List<T> found, T[] results)
        {
            if (results == null) return 0;
            int n = Math.Min(found.Count, results.Length);
            for (int i = 0; i < n; i++) results[i] = found[i];
            return n;
        }

        // ---- fixed step ----
        private static void Step(float dt)
        {
            // The bodies move first, and then contacts are only detected and reported. Nothing
            // later in this step separates overlapping bodies or changes their velocities, which
            // Unity's solver does in the same step.
            foreach (Rigidbody2D b in _bodies.ToArray())
                if ((Object)b != null) b.Step(dt);

            var live = new List<Collider2D>();
            foreach (Collider2D c in _colliders) if (c.Live) live.Add(c);
            var min = new Vector2[live.Count];
            var max = new Vector2[live.Count];
            for (int i = 0; i < live.Count; i++)
            {
                Vector2 c = live[i].Center, h = live[i].HalfExtents;
                min[i] = c - h; max[i] = c + h;
            }

            var now = new Dictionary<Pair, bool>();
            for (int i = 0; i < live.Count; i++)
            {
                Collider2D a = live[i];
                Rigidbody2D ra = null;
                bool raKnown = false;
                for (int j = i + 1; j < live.Count; j++)
                {
                    if (min[i].x > max[j].x || min[j].x > max[i].x || min[i].y > max[j].y || min[j].y > max[i].y) continue;
                    Collider2D b = live[j];
                    if (a.gameObject == b.gameObject || GetIgnoreLayerCollision(a.gameObject.layer, b.gameObject.layer)) continue;
                    if (!raKnown) { ra = a.attachedRigidbody; raKnown = true; }
                    Rigidbody2D rb = b.attachedRigidbody;
                    if ((Object)ra != null && ra == rb) continue;
                    bool trigger = a.isTrigger || b.isTrigger;
                    // Trigger pairs pass whatever their rigidbodies are, so two colliders with no
                    // Rigidbody2D, or with a non-simulated one, still get trigger messages here.
                    // Unity sends trigger messages only when a simulated Rigidbody2D is in the
                    // pair. Collision pairs need a simulated Dynamic body. Kinematic contacts that
                    // Unity reports when useFullKinematicContacts is on never count here.
                    if (!trigger && !Dynamic(ra) && !Dynamic(rb)) continue;
                    var p = new Pair(a, b);
                    if (_ignored.Contains(p) || !a.Overlaps(b)) continue;
                    now[p] = trigger;
                }
            }

            Dictionary<Pair, bool> before = _contacts;
            _contacts = now;
            foreach (KeyValuePair<Pair, bool> e in now)
            {
                bool was;
                bool stay = before.TryGetValue(e.Key, out was) && was == e.Value;
                Dispatch(e.Key, e.Value, stay ? "Stay2D" : "Enter2D");
            }
            foreach (KeyValuePair<Pair, bool> e in before)
            {
                bool isNow;
                if (now.TryGetValue(e.Key, out isNow) && isNow == e.Value) continue;
                if (callbacksOnDisable || (e.Key.a.Live && e.Key.b.Live)) Dispatch(e.Key, e.Value, "Exit2D");
            }
        }

        private static bool Dynamic(Rigidbody2D rb)
        {
            return (Object)rb != null && rb.simulated && rb.bodyType == RigidbodyType2D.Dynamic;
        }

        private static void Dispatch(Pair p, bool trigger, string phase)
        {
            Send(p.a, p.b, trigger, phase);
            Send(p.b, p.a, trigger, phase);
        }

        // Sends the message about `other` to the objects of `self` (its own and its rigidbody's).
        private static void Send(Collider2D self, Collider2D other, bool trigger, string phase)
        {
            if ((Object)self == null) return;
            GameObject go = self.gameObject;
            Rigidbody2D rb = self.attachedRigidbody;
            GameObject rbGo = (Object)rb != null ? rb.gameObject : null;
            object arg = other;
            if (!trigger)
            {
                Rigidbody2D orb = (Object)other != null ? other.attachedRigidbody : null;
                Vector2 v = (Object)rb != null ? rb.velocity : Vector2.zero;
                Vector2 ov = (Object)orb != null ? orb.velocity : Vector2.zero;
                arg = new Collision2D { collider = other, otherCollider = self, relativeVelocity = ov - v };
            }
            string message = (trigger ? "OnTrigger" : "OnCollision") + phase;
            SendTo(go, message, arg);
            if ((Object)rbGo != null && rbGo != go) SendTo(rbGo, message, arg);
        }

        private static void SendTo(GameObject go, string message, object arg)
        {
            if ((Object)go != null) Messages.Send(go, message, arg, true, SendMessageOptions.DontRequireReceiver);
        }

        // An unordered pair of colliders, compared by reference.
        private struct Pair : IEquatable<Pair>
        {
            public readonly Collider2D a, b;
            public Pair(Collider2D a, Collider2D b) { this.a = a; this.b = b; }

            public bool Equals(Pair o)
            {
                return (ReferenceEquals(a, o.a) && ReferenceEquals(b, o.b)) || (ReferenceEquals(a, o.b) && ReferenceEquals(b, o.a));
            }

            public override bool Equals(object obj) { return obj is Pair && Equals((Pair)obj); }
            public override int GetHashCode() { return RuntimeHelpers.GetHashCode(a) ^ RuntimeHelpers.GetHashCode(b); }
        }
    }
}
