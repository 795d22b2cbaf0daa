// Stand-in for Unity's 2D and 3D hit tests: colliders are tested by their world bounds (the transform's
// position and scale), so that a tap at a screen point reaches the objects under it.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class Collider2D : Behaviour
    {
        public Vector2 offset;
        internal virtual bool Contains(Vector2 p) { return false; }
        public Bounds bounds { get { return WorldBounds(); } }
        internal virtual Bounds WorldBounds() { return new Bounds(transform.position, Vector3.zero); }
        public bool OverlapPoint(Vector2 p) { return Contains(p); }
    }
    public class BoxCollider2D : Collider2D
    {
        public Vector2 size = Vector2.one;
        internal override Bounds WorldBounds()
        {
            var s = transform.lossyScale;
            var c = transform.position + new Vector3(offset.x * s.x, offset.y * s.y, 0);
            return new Bounds(c, new Vector3(Mathf.Abs(size.x * s.x), Mathf.Abs(size.y * s.y), 0));
        }
        internal override bool Contains(Vector2 p)
        {
            var b = WorldBounds();
            return p.x >= b.min.x && p.x <= b.max.x && p.y >= b.min.y && p.y <= b.max.y;
        }
    }
    public class CircleCollider2D : Collider2D
    {
        public float radius = 0.5f;
        internal override bool Contains(Vector2 p)
        {
            var s = transform.lossyScale;
            var c = (Vector2)transform.position + new Vector2(offset.x * s.x, offset.y * s.y);
            return Vector2.Distance(c, p) <= radius * Mathf.Max(Mathf.Abs(s.x), Mathf.Abs(s.y));
        }
    }

    public static class Physics2D
    {
        static IEnumerable<Collider2D> Hits(Vector2 point, float minDepth, float maxDepth)
        {
            return Object.FindObjectsOfType<Collider2D>()
                .Where(c => c.enabled && c.Contains(point) && c.transform.position.z >= minDepth && c.transform.position.z <= maxDepth);
        }
        public static Collider2D[] OverlapPointAll(Vector2 point) { return Hits(point, float.NegativeInfinity, float.PositiveInfinity).ToArray(); }
        public static Collider2D[] OverlapPointAll(Vector2 point, int layerMask, float minDepth = float.NegativeInfinity, float maxDepth = float.PositiveInfinity)
        {
            return Hits(point, minDepth, maxDepth).ToArray();
        }
        public static Collider2D OverlapPoint(Vector2 point) { return Hits(point, float.NegativeInfinity, float.PositiveInfinity).FirstOrDefault(); }
    }

    public class Collider : Component
    {
        public bool enabled = true;
        public Vector3 center;
        public Vector3 size = Vector3.one;
        public Bounds bounds
        {
            get { var s = transform.lossyScale; return new Bounds(transform.TransformPoint(center), Vector3.Scale(size, new Vector3(Mathf.Abs(s.x), Mathf.Abs(s.y), Mathf.Abs(s.z)))); }
        }
    }
    public class BoxCollider : Collider { }

    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Transform transform { get { return collider.transform; } }
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
    }

    public static class Physics
    {
        // Slab test of the ray against each active collider's box.
        public static RaycastHit[] RaycastAll(Ray ray, float maxDistance = float.PositiveInfinity)
        {
            var res = new List<RaycastHit>();
            foreach (var c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled) continue;
                var b = c.bounds;
                float tmin = 0, tmax = maxDistance;
                bool hit = true;
                for (int i = 0; i < 3 && hit; i++)
                {
                    float o = Axis(ray.origin, i), d = Axis(ray.direction, i), lo = Axis(b.min, i), hi = Axis(b.max, i);
                    if (Mathf.Abs(d) < 1e-6f) { if (o < lo || o > hi) hit = false; continue; }
                    float t1 = (lo - o) / d, t2 = (hi - o) / d;
                    tmin = Mathf.Max(tmin, Mathf.Min(t1, t2)); tmax = Mathf.Min(tmax, Mathf.Max(t1, t2));
                    if (tmin > tmax) hit = false;
                }
                if (hit) res.Add(new RaycastHit { collider = c, point = ray.origin + ray.direction * tmin, distance = tmin });
            }
            return res.ToArray();
        }
        static float Axis(Vector3 v, int i) { return i == 0 ? v.x : i == 1 ? v.y : v.z; }
    }
}
