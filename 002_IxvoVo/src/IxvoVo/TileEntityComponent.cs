/*
 * An entity variant that writes a third UV set when a mesh is modified. It projects each vertex
 * onto the mesh's XY extent, so faces pointing along Z get planar coordinates.
 */
using UnityEngine;

namespace IxvoVo
{
    class TileEntityComponent : EntityComponent
    {
        internal override void ModifyMesh(GameObject meshInstance)
        {
            MeshFilter filter = meshInstance.GetComponent<MeshFilter>();
            Mesh mesh = filter.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = new Vector2[vertices.Length];

            // minBounds starts at the lowest float and is raised with Max, while maxBounds starts
            // at the highest and is lowered with Min. After the loop, minBounds holds the largest
            // coordinates and maxBounds the smallest.
            Vector3 minBounds = new Vector3(float.MinValue, float.MinValue, float.MinValue);
            Vector3 maxBounds = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 vertice = vertices[i];
                minBounds.x = System.Math.Max(minBounds.x, vertice.x);
                minBounds.y = System.Math.Max(minBounds.y, vertice.y);
                minBounds.z = System.Math.Max(minBounds.z, vertice.z);
                maxBounds.x = System.Math.Min(maxBounds.x, vertice.x);
                maxBounds.y = System.Math.Min(maxBounds.y, vertice.y);
                maxBounds.z = System.Math.Min(maxBounds.z, vertice.z);
            }

            for (int i = 0; i < vertices.Length; i++)
            {
                Vector3 normal = normals[i];
                // Vertices whose normal is nearly perpendicular to Z (absolute dot product below
                // 0.1) get the center UV (0.5, 0.5).
                if (Mathf.Abs(Vector3.Dot(normal, Vector3.forward)) < 0.1f)
                {
                    uvs[i] = new Vector2(0.5f, 0.5f);
                }
                else
                {
                    Vector3 vertice = vertices[i];
                    // This maps x and y from the smallest to the largest coordinate onto 0..1. For
                    // example, with x running from 2 to 6, x = 3 maps to 0.25.
                    uvs[i] = new Vector2((vertice.x - maxBounds.x) / (minBounds.x - maxBounds.x), (vertice.y - maxBounds.y) / (minBounds.y - maxBounds.y));
                }
            }

            // The shared mesh is written, so every object using it sees the new UVs.
            mesh.uv3 = uvs;
            filter.sharedMesh = mesh;
        }
    }
}
