// Stand-in for the engine's physics: colliders with world bounds, ray casts against those bounds (against
// the triangles for a mesh collider), and trigger contacts between those bounds. No simulation runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct RaycastHit
    {
        public Collider collider { get; internal set; }
        public Vector3 point { get; internal set; }
        public Vector3 normal { get; internal set; }
        public float distance { get; internal set; }
        public int triangleIndex { get; internal set; }
        public Transform transform => collider == null ? null : collider.transform;
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
        public bool isTrigger { get; set; }
        public virtual Bounds bounds => new Bounds(transform.position, Vector3.zero);

        internal virtual bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            // Every collider except a mesh collider is hit on its world-space bounding box. A
            // sphere or a rotated box is therefore struck on its enclosing axis-aligned box, not
            // on its own surface as in Unity.
            if (!Geometry.RayBox(ray, bounds, out float d, out Vector3 n) || d > maxDistance) return false;
            hit = new RaycastHit { collider = this, point = ray.origin + ray.direction * d, normal = n, distance = d, triangleIndex = -1 };
            return true;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 size { get; set; } = Vector3.one;
        public Vector3 center { get; set; }
        public override Bounds bounds => Geometry.ToWorld(transform, center, size);
    }

    public class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
        public Vector3 center { get; set; }
        public override Bounds bounds
        {
            get
            {
                Vector3 s = transform.lossyScale;
                float r = radius * Math.Max(Math.Abs(s.x), Math.Max(Math.Abs(s.y), Math.Abs(s.z)));
                return new Bounds(transform.TransformPoint(center), new Vector3(2 * r, 2 * r, 2 * r));
            }
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }
        public override Bounds bounds => sharedMesh == null ? base.bounds : Geometry.ToWorld(transform, sharedMesh.bounds.center, sharedMesh.bounds.size);

        public bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Cast(ray, maxDistance, out hitInfo);

        // Nearest front or back face hit, in world space.
        internal override bool Cast(Ray ray, float maxDistance, out RaycastHit hit)
        {
            hit = default;
            if (sharedMesh == null) return false;
            Vector3[] v = sharedMesh.RawVertices;
            int[] t = sharedMesh.RawTriangles;
            Vector3[] w = new Vector3[v.Length];
            for (int i = 0; i < v.Length; i++) w[i] = transform.TransformPoint(v[i]);
            Vector3 dir = ray.direction.normalized;
            float best = maxDistance; int found = -1; Vector3 bestN = Vector3.zero;
            for (int i = 0; i + 2 < t.Length; i += 3)
            {
                Vector3 a = w[t[i]], e1 = w[t[i + 1]] - a, e2 = w[t[i + 2]] - a;
                Vector3 p = Vector3.Cross(dir, e2);
                float det = Vector3.Dot(e1, p);
                if (Math.Abs(det) < 1e-12f) continue;
                Vector3 s = ray.origin - a;
                float u = Vector3.Dot(s, p) / det;
                if (u < 0 || u > 1) continue;
                Vector3 q = Vector3.Cross(s, e1);
                float vv = Vector3.Dot(dir, q) / det;
                if (vv < 0 || u + vv > 1) continue;
                float d = Vector3.Dot(e2, q) / det;
                if (d < 0 || d > best) continue;
                best = d; found = i / 3; bestN = Vector3.Cross(e1, e2).normalized;
            }
            if (found < 0) return false;
            hit = new RaycastHit { collider = this, point = ray.origin + dir * best, normal = bestN, distance = best, triangleIndex = found };
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
    }

    public static class Physics
    {
        const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo) => Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance) => Raycast(ray, out hitInfo, maxDistance, DefaultRaycastLayers);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask) => Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            bool any = false;
            ray = new Ray(ray.origin, ray.direction.normalized);
            // Back faces of mesh colliders are hit too (see MeshCollider.Cast), while Unity's
            // queries skip them by default.
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                if (c.Cast(ray, any ? hitInfo.distance : maxDistance, out RaycastHit h)) { hitInfo = h; any = true; }
            }
            return any;
        }

        static readonly List<(Collider a, Collider b)> touching = new();

        // The physics step's trigger messages: a pair of active colliders, one a trigger and one of the two with a
        // Rigidbody (on its object or above), gets OnTriggerEnter on both objects' scripts when their world bounds begin
        // to overlap, OnTriggerStay while they do, and OnTriggerExit when they stop or one is switched off or destroyed.
        internal static void SendTriggers()
        {
            var live = Object.FindObjectsOfType<Collider>().Where(c => c.enabled).Select(c => (c, body: c.GetComponentInParent<Rigidbody>())).ToList();
            var now = new List<(Collider a, Collider b)>();
            for (int i = 0; i < live.Count; i++)
            {
                if (live[i].body == null) continue;
                for (int j = 0; j < live.Count; j++)
                    if (j != i && !(live[j].body != null && j < i) && !ReferenceEquals(live[i].body, live[j].body) && (live[i].c.isTrigger || live[j].c.isTrigger)
                        && Overlap(live[i].c.bounds, live[j].c.bounds))
                        now.Add((live[i].c, live[j].c));
            }
            foreach (var p in touching.Where(p => !now.Any(n => Same(n, p))).ToList()) Send("OnTriggerExit", p);
            foreach (var p in now) Send(touching.Any(t => Same(t, p)) ? "OnTriggerStay" : "OnTriggerEnter", p);
            touching.Clear();
            touching.AddRange(now);
        }

        static bool Same((Collider a, Collider b) p, (Collider a, Collider b) q) =>
            ReferenceEquals(p.a, q.a) && ReferenceEquals(p.b, q.b) || ReferenceEquals(p.a, q.b) && ReferenceEquals(p.b, q.a);
        /// <summary>
        /// Boxes that only touch count as overlapping. As with ray casts, the shapes are compared
        /// by their world-space bounding boxes, not by Unity's exact contact between the shapes.
        /// </summary>
        static bool Overlap(Bounds p, Bounds q) =>
            p.min.x <= q.max.x && q.min.x <= p.max.x && p.min.y <= q.max.y && q.min.y <= p.max.y && p.min.z <= q.max.z && q.min.z <= p.max.z;

        // To the scripts of each of the two objects still active, with the other collider.
        static void Send(string message, (Collider a, Collider b) p)
        {
            foreach (var (self, other) in new[] { (p.a, p.b), (p.b, p.a) })
                if (self && self.gameObject.activeInHierarchy)
                    foreach (var mb in self.gameObject.comps.OfType<MonoBehaviour>().ToList()) if (!mb.destroyed) mb.Send(message, other);
        }
    }
}
