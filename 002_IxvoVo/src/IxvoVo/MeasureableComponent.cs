/*
 * Supports measuring on a mesh by providing per-triangle normals and, for each triangle edge, the
 * matching edge of an adjacent triangle. Face normals are built lazily on first request. Edge
 * neighbors are computed by a coroutine that GetNeighborEdge starts on its first call, and every
 * query returns -1 until that coroutine finishes. Edge slots are indexed like the mesh's triangle
 * index array, so slot 3t+k is the edge from corner k to corner k+1 of triangle t.
 */
using System.Collections;
using System.Diagnostics;
using UnityEngine;

namespace IxvoVo
{
    public class MeasureableComponent : MonoBehaviour
    {
        /**
         * Whether MeasureableComponent has been created and we still need to kick off calculating the neighbors.
         */
        private bool needToCalculateNeighbors = true;
        /**
         * Whether we have finished calculating the position of the neighbors.
         */
        private bool finishedCalculatingNeighbors = false;
        /**
         * The neighbors that are available for measuring
         */
        private int[] neighbors;
        private Vector3[] faceNormals;

        /// <summary>
        /// Each face normal is the normalized sum of its three vertex normals. For example, corner
        /// normals (0,0,1), (0,0,1) and (1,0,0) sum to (1,0,2), which normalizes to about (0.45, 0,
        /// 0.89). The result is computed once and cached, so later mesh edits are not reflected.
        /// </summary>
        internal Vector3 getFaceNormal(int faceIndex)
        {
            if (faceNormals == null)
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null)
                {
                    int[] faces = filter.sharedMesh.triangles;
                    Vector3[] normals = filter.sharedMesh.normals;
                    faceNormals = new Vector3[faces.Length / 3];
                    for (int i = 0; i < faces.Length; i += 3)
                    {
                        Vector3 normal = normals[faces[i]];
                        normal += normals[faces[i + 1]];
                        normal += normals[faces[i + 2]];
                        normal.Normalize();
                        faceNormals[i / 3] = normal;
                    }
                }
            }
            return faceNormals[faceIndex];
        }

        /**
         * Gets the neighbor edge.  If the edge has not yet been calculated, it returns -1
         */
        internal int GetNeighborEdge(int edge)
        {
            // The flag is cleared before starting, so the coroutine is launched at most once per
            // component.
            if (needToCalculateNeighbors)
            {
                needToCalculateNeighbors = false;
                StartCoroutine(calculateNeighbors());
            }
            if (finishedCalculatingNeighbors)
            {
                // The result is the slot index of the paired edge in the triangle array, or -1
                // when that edge found no match.
                return neighbors[edge];
            }
            return -1;
        }

        private IEnumerator calculateNeighbors()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
            {
                int[] faces = filter.sharedMesh.triangles;
                Vector3[] vertices = filter.sharedMesh.vertices;
                // There is one slot per triangle corner, and each starts at -1 until it is paired.
                neighbors = new int[faces.Length];
                for (int i = 0; i < neighbors.Length; i++)
                {
                    neighbors[i] = -1;
                }
                Stopwatch totalWatch = new Stopwatch();
                totalWatch.Start();
                long currentElapsed = totalWatch.ElapsedMilliseconds;
                for (int face = 0; face < faces.Length; face += 3)
                {
                    int triangle = face / 3;
                    for (int vertex = 0; vertex < 3; vertex++)
                    {
                        // Edges that an earlier triangle's search already paired are skipped.
                        if (neighbors[face + vertex] == -1)
                        {
                            int curIndice = faces[face + vertex];
                            int nextIndice = faces[face + (vertex + 1) % 3];

                            Vector3 v0 = vertices[curIndice];
                            Vector3 v1 = vertices[nextIndice];

                            // Only later triangles are searched, because earlier ones would
                            // already have paired any edge they share with this one.
                            for (int j = face + 3; j < faces.Length; j += 3)
                            {
                                int t = j / 3;
                                if (triangle != t)
                                {
                                    for (int u = 2; u >= 0; u--)
                                    {
                                        // (u+2)%3 equals v below, so the slot tested is the
                                        // candidate's edge from corner v to corner u. For example,
                                        // u = 0 gives v = 2 and slot j+2, the edge from corner 2
                                        // back to corner 0.
                                        if (neighbors[j + (u + 2) % 3] == -1)
                                        {
                                            int v = u - 1;
                                            if (v < 0)
                                            {
                                                v += 3;
                                            }
                                            int c = faces[j + u];
                                            int n = faces[j + v];

                                            Vector3 v2 = vertices[c];
                                            Vector3 v3 = vertices[n];

                                            // This matches when the candidate edge runs opposite
                                            // to this one, either by shared indices or by
                                            // positions within 0.001. Adjacent triangles with
                                            // consistent winding are paired even when their
                                            // vertices are split into separate indices.
                                            if ((curIndice == c && nextIndice == n) ||
                                                (MathUtilities.EpsilonEquals(v0, v2, .001f) && MathUtilities.EpsilonEquals(v1, v3, .001f)))
                                            {
                                                // Pairs are stored both ways. The break ends the
                                                // corner loop, and setting j to the array length
                                                // ends the candidate loop.
                                                neighbors[face + vertex] = j + v;
                                                neighbors[j + v] = face + vertex;
                                                u = 0;
                                                j = faces.Length;
                                                break;
                                            }
                                            // Outside measuring mode, the search pauses one second
                                            // per candidate edge tested, so background work crawls
                                            // until the tool is active.
                                            if (HandControllerInput.interactionMode != HandControllerInput.InteractionMode.MeasuringTool)
                                            {
                                                yield return new WaitForSeconds(1f);
                                            }
                                            // The coroutine yields a frame whenever more than 6 ms
                                            // have passed since the last yield, which spreads the
                                            // pairwise search over many frames.
                                            if (totalWatch.ElapsedMilliseconds - currentElapsed > 6)
                                            {
                                                currentElapsed = totalWatch.ElapsedMilliseconds;
                                                yield return null;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    if (HandControllerInput.interactionMode != HandControllerInput.InteractionMode.MeasuringTool)
                    {
                        yield return new WaitForSeconds(1f);
                    }
                    if (totalWatch.ElapsedMilliseconds - currentElapsed > 6)
                    {
                        currentElapsed = totalWatch.ElapsedMilliseconds;
                        yield return null;
                    }
                }
            }
            // This is set after the loop completes, or straight away when there is no MeshFilter.
            finishedCalculatingNeighbors = true;
        }
    }
}
