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
        /// <summary>
        /// Indices are stored without a check, whereas Unity refuses triangles that point past the
        /// vertex array and logs an error.
        /// </summary>
        public int[] triangles { get => (int[])_triangles.Clone(); set => _triangles = Copy(value); }

        static T[] Copy<T>(T[] a) => a == null ? new T[0] : (T[])a.Clone();

        internal Vector3[] RawVertices => _vertices;
        internal int[] RawTriangles => _triangles;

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

        // A ray's entry into a box (Bounds.IntersectRay) and the face normal there.
        internal static bool RayBox(Ray ray, Bounds b, out float dist, out Vector3 normal)
        {
            normal = Vector3.zero;
            // the engine reports no hit on a collider the ray starts inside
            if (!b.IntersectRay(ray, out dist) || dist == 0 && b.Contains(ray.origin)) return false;
            Vector3 k = ray.GetPoint(dist) - b.center; int axis = 0; float best = -1;
            for (int i = 0; i < 3; i++) { float r = b.extents[i] == 0 ? float.PositiveInfinity : Math.Abs(k[i]) / b.extents[i]; if (r > best) { best = r; axis = i; } }
            normal[axis] = Math.Sign(k[axis]);
            return true;
        }
    }
}
