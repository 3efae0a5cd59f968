// Stand-in for the engine (UnityEngine): 2D colliders (circle and axis-aligned box shapes) and the 3D Collider type.
using System.Collections.Generic;

namespace UnityEngine
{
    // A collider takes part in queries and trigger messages while it is enabled and its object is active in the
    // hierarchy. Shapes follow the transform's position and scale; rotation is not applied (boxes stay axis-aligned).
    public class Collider2D : Behaviour
    {
        public bool isTrigger { get; set; }
        public Vector2 offset { get; set; }

        // The rigidbody on this object or the nearest ancestor.
        public Rigidbody2D attachedRigidbody
        {
            get
            {
                for (Transform t = transform; t != null; t = t.parent)
                {
                    var rb = t.GetComponent<Rigidbody2D>();
                    if ((Object)rb != null) return rb;
                }
                return null;
            }
        }

        public Bounds bounds
        {
            get
            {
                Vector2 c = Center, h = HalfExtents;
                return new Bounds(new Vector3(c.x, c.y, transform.position.z), new Vector3(h.x * 2f, h.y * 2f, 0f));
            }
        }

        public bool OverlapPoint(Vector2 point) { return ClosestDistance(point) <= 0f; }

        internal bool Live { get { return isActiveAndEnabled; } }

        // The registry of enabled colliders on active objects (the engine's life cycle calls these).
        private void OnEnable() { Physics2D.Add(this); }
        private void OnDisable() { Physics2D.Remove(this); }

        internal Vector2 Center
        {
            get { Vector3 p = transform.TransformPoint(new Vector3(offset.x, offset.y, 0f)); return new Vector2(p.x, p.y); }
        }

        internal Vector2 Scale
        {
            get { Vector3 s = transform.lossyScale; return new Vector2(Mathf.Abs(s.x), Mathf.Abs(s.y)); }
        }

        internal virtual bool IsCircle { get { return false; } }
        internal virtual float WorldRadius { get { return 0f; } }
        internal virtual Vector2 HalfExtents { get { return Vector2.zero; } }

        // Distance from a point to the shape (0 or less inside).
        internal float ClosestDistance(Vector2 p)
        {
            if (IsCircle) return (p - Center).magnitude - WorldRadius;
            Vector2 c = Center, h = HalfExtents;
            float dx = Mathf.Abs(p.x - c.x) - h.x, dy = Mathf.Abs(p.y - c.y) - h.y;
            if (dx <= 0f && dy <= 0f) return Mathf.Max(dx, dy);
            return new Vector2(Mathf.Max(dx, 0f), Mathf.Max(dy, 0f)).magnitude;
        }

        // The point of the shape's outline or inside nearest to p.
        internal Vector2 ClosestPoint(Vector2 p)
        {
            Vector2 c = Center;
            if (IsCircle)
            {
                Vector2 d = p - c;
                float r = WorldRadius;
                return d.magnitude <= r ? p : c + d.normalized * r;
            }
            Vector2 h = HalfExtents;
            return new Vector2(Mathf.Clamp(p.x, c.x - h.x, c.x + h.x), Mathf.Clamp(p.y, c.y - h.y, c.y + h.y));
        }

        internal bool OverlapsCircle(Vector2 center, float radius) { return ClosestDistance(center) <= radius; }

        internal bool OverlapsBox(Vector2 min, Vector2 max)
        {
            Vector2 c = Center;
            if (IsCircle)
            {
                Vector2 q = new Vector2(Mathf.Clamp(c.x, min.x, max.x), Mathf.Clamp(c.y, min.y, max.y));
                return (q - c).magnitude <= WorldRadius;
            }
            Vector2 h = HalfExtents;
            return c.x - h.x <= max.x && c.x + h.x >= min.x && c.y - h.y <= max.y && c.y + h.y >= min.y;
        }

        internal bool Overlaps(Collider2D other)
        {
            if (other.IsCircle) return OverlapsCircle(other.Center, other.WorldRadius);
            Vector2 c = other.Center, h = other.HalfExtents;
            return OverlapsBox(c - h, c + h);
        }
    }

    public class CircleCollider2D : Collider2D
    {
        public CircleCollider2D() { radius = 0.5f; }

        public float radius { get; set; }

        internal override bool IsCircle { get { return true; } }
        internal override float WorldRadius { get { Vector2 s = Scale; return radius * Mathf.Max(s.x, s.y); } }
        internal override Vector2 HalfExtents { get { float r = WorldRadius; return new Vector2(r, r); } }
    }

    public class BoxCollider2D : Collider2D
    {
        public BoxCollider2D() { size = Vector2.one; }

        public Vector2 size { get; set; }

        internal override Vector2 HalfExtents { get { Vector2 s = Scale; return new Vector2(size.x * s.x, size.y * s.y) * 0.5f; } }
    }

    // The 3D collider: only its type is used (game extension methods on it).
    public class Collider : Component
    {
    }
}
