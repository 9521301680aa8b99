// Stand-in for the engine's Mesh and MeshFilter: keeps the mesh data the app writes and reads back.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Mesh : Object
    {
        Vector3[] _vertices = new Vector3[0], _normals = new Vector3[0];
        Vector2[] _uv = new Vector2[0], _uv3 = new Vector2[0];
        int[] _triangles = new int[0];

        public IndexFormat indexFormat { get; set; }
        public int blendShapeCount => 0;
        public Bounds bounds { get; set; }
        public int vertexCount => _vertices.Length;
        public Vector3[] vertices { get => (Vector3[])_vertices.Clone(); set { _vertices = Copy(value); RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])_normals.Clone(); set => _normals = Copy(value); }
        public Vector2[] uv { get => (Vector2[])_uv.Clone(); set => _uv = Copy(value); }
        public Vector2[] uv3 { get => (Vector2[])_uv3.Clone(); set => _uv3 = Copy(value); }
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = Copy(value); }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        internal Vector3[] RawVertices => _vertices;
        internal int[] RawTriangles => _triangles;

        // A closed box of the given size around the origin (eight corners, twelve triangles), for primitives.
        internal static Mesh Box(string name, Vector3 size)
        {
            Vector3 e = size * 0.5f;
            Vector3[] v = new Vector3[8];
            for (int i = 0; i < 8; i++) v[i] = new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
            Mesh m = new Mesh { name = name, vertices = v, triangles = new[] { 0, 2, 3, 0, 3, 1, 4, 5, 7, 4, 7, 6, 0, 1, 5, 0, 5, 4, 2, 6, 7, 2, 7, 3, 0, 4, 6, 0, 6, 2, 1, 3, 7, 1, 7, 5 } };
            m.RecalculateNormals();
            return m;
        }

        internal Mesh CloneMesh()
        {
            Mesh m = (Mesh)MemberwiseClone();
            m.name = name;
            return m;
        }

        public void RecalculateBounds()
        {
            if (_vertices.Length == 0) { bounds = new Bounds(Vector3.zero, Vector3.zero); return; }
            Vector3 min = _vertices[0], max = _vertices[0];
            foreach (Vector3 v in _vertices) Geometry.Grow(ref min, ref max, v);
            bounds = new Bounds((min + max) * 0.5f, max - min);
        }

        public void RecalculateNormals()
        {
            Vector3[] n = new Vector3[_vertices.Length];
            for (int i = 0; i + 2 < _triangles.Length; i += 3)
            {
                int a = _triangles[i], b = _triangles[i + 1], c = _triangles[i + 2];
                Vector3 face = Vector3.Cross(_vertices[b] - _vertices[a], _vertices[c] - _vertices[a]);
                n[a] = n[a] + face; n[b] = n[b] + face; n[c] = n[c] + face;
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            _normals = n;
        }
    }

    public class MeshFilter : Component
    {
        bool _instanced;
        public Mesh sharedMesh { get; set; }
        public Mesh mesh
        {
            get
            {
                if (!_instanced) { sharedMesh = sharedMesh == null ? new Mesh() : sharedMesh.CloneMesh(); _instanced = true; }
                return sharedMesh;
            }
            set { sharedMesh = value; _instanced = true; }
        }
    }

    // Box arithmetic shared by the mesh, renderer and collider stand-ins.
    static class Geometry
    {
        internal static void Grow(ref Vector3 min, ref Vector3 max, Vector3 v)
        {
            min = new Vector3(Math.Min(min.x, v.x), Math.Min(min.y, v.y), Math.Min(min.z, v.z));
            max = new Vector3(Math.Max(max.x, v.x), Math.Max(max.y, v.y), Math.Max(max.z, v.z));
        }

        // World-space box around a local box carried through a transform.
        internal static Bounds ToWorld(Transform t, Vector3 center, Vector3 size)
        {
            Vector3 e = size * 0.5f, min = default, max = default;
            for (int i = 0; i < 8; i++)
            {
                Vector3 p = t.TransformPoint(center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z));
                if (i == 0) { min = p; max = p; } else Grow(ref min, ref max, p);
            }
            return new Bounds((min + max) * 0.5f, max - min);
        }

        // Slab test of a ray against a box; gives the entry distance and the face normal.
        internal static bool RayBox(Ray ray, Bounds b, out float dist, out Vector3 normal)
        {
            float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
            int axis = 0; float sign = 0;
            Vector3 c = b.center, e = b.extents;
            dist = 0; normal = Vector3.zero;
            for (int i = 0; i < 3; i++)
            {
                float o = ray.origin[i], d = ray.direction[i], lo = c[i] - e[i], hi = c[i] + e[i];
                if (Math.Abs(d) < 1e-12f) { if (o < lo || o > hi) return false; continue; }
                float t1 = (lo - o) / d, t2 = (hi - o) / d;
                float s = -1;
                if (t1 > t2) { float tt = t1; t1 = t2; t2 = tt; s = 1; }
                if (t1 > tmin) { tmin = t1; axis = i; sign = s; }
                if (t2 < tmax) tmax = t2;
                if (tmin > tmax) return false;
            }
            if (tmin < 0) return false; // the engine reports no hit on a collider the ray starts inside
            dist = tmin;
            Vector3 n = Vector3.zero; n[axis] = sign; normal = n;
            return true;
        }
    }
}
