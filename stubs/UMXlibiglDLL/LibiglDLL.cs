/*
 * Plain stand-in for the native libigl binding (UMX3rdParty.UMXlibiglDLL) whose LSCM the UV LSCM unwrap
 * calls. It does not solve least-squares conformal maps: it returns a flattening of the given triangles,
 * unfolding them across shared edges from the first triangle of each connected part, so that each
 * triangle keeps its 3D shape where its vertices are first laid down. Triangles wind clockwise seen from
 * the front, as Unity's do, and stay clockwise in UV space; separate parts are laid side by side.
 */
using System.Collections.Generic;
using UnityEngine;

namespace UMX3rdParty.UMXlibiglDLL
{
    public static class LibiglDLL
    {
        /// <summary>
        /// Writes one UV for each of the vertexCount vertices into outUVs; triangles holds three vertex
        /// indices for each of the triangleCount triangles. The last flag is ignored here.
        /// </summary>
        public static void LSCM(int vertexCount, Vector3[] vertices, int triangleCount, int[] triangles, Vector2[] outUVs, bool flag)
        {
            var placed = new bool[vertexCount];
            var visited = new bool[triangleCount];
            var edgeTriangles = new Dictionary<(int, int), List<int>>();
            for (int t = 0; t < triangleCount; t++)
            {
                for (int k = 0; k < 3; k++)
                {
                    var key = EdgeKey(triangles[t * 3 + k], triangles[t * 3 + (k + 1) % 3]);
                    if (edgeTriangles.TryGetValue(key, out var list) == false)
                        edgeTriangles.Add(key, list = new List<int>());
                    list.Add(t);
                }
            }

            float offsetX = 0f;
            var queue = new Queue<int>();
            for (int start = 0; start < triangleCount; start++)
            {
                if (visited[start])
                    continue;

                // The first triangle of a part: a at the part's origin, b along u, c below the edge (clockwise).
                int a = triangles[start * 3], b = triangles[start * 3 + 1], c = triangles[start * 3 + 2];
                float maxX = offsetX;
                if (!placed[a]) Place(outUVs, placed, a, new Vector2(offsetX, 0f));
                if (!placed[b]) Place(outUVs, placed, b, outUVs[a] + new Vector2((vertices[b] - vertices[a]).magnitude, 0f));
                if (!placed[c]) Place(outUVs, placed, c, Unfold(vertices, outUVs, a, b, c, -1f));
                visited[start] = true;
                queue.Enqueue(start);

                while (queue.Count > 0)
                {
                    int t = queue.Dequeue();
                    for (int k = 0; k < 3; k++)
                    {
                        int v = triangles[t * 3 + k];
                        maxX = Mathf.Max(maxX, outUVs[v].x);
                        int p = triangles[t * 3 + (k + 1) % 3];
                        foreach (int n in edgeTriangles[EdgeKey(v, p)])
                        {
                            if (visited[n])
                                continue;
                            visited[n] = true;
                            queue.Enqueue(n);
                            for (int j = 0; j < 3; j++)
                            {
                                int r = triangles[n * 3 + j];
                                if (placed[r])
                                    continue;
                                // The neighbour keeps the winding of the triangles already laid down.
                                int nextOfR = triangles[n * 3 + (j + 1) % 3], prevOfR = triangles[n * 3 + (j + 2) % 3];
                                if (placed[nextOfR] && placed[prevOfR])
                                    Place(outUVs, placed, r, Unfold(vertices, outUVs, nextOfR, prevOfR, r, -1f));
                            }
                        }
                    }
                }
                offsetX = maxX + 1f;
            }
        }

        static (int, int) EdgeKey(int v0, int v1)
        {
            return v0 < v1 ? (v0, v1) : (v1, v0);
        }

        static void Place(Vector2[] uvs, bool[] placed, int vertex, Vector2 uv)
        {
            uvs[vertex] = uv;
            placed[vertex] = true;
        }

        /// <summary>
        /// The UV of r in the triangle (p, q, r) whose p and q are laid down, keeping the triangle's 3D
        /// shape scaled to the laid edge, on the side that gives the triangle the winding sign given.
        /// </summary>
        static Vector2 Unfold(Vector3[] vertices, Vector2[] uvs, int p, int q, int r, float winding)
        {
            Vector3 pq = vertices[q] - vertices[p], pr = vertices[r] - vertices[p];
            float length3D = pq.magnitude;
            Vector2 edge = uvs[q] - uvs[p];
            float length2D = edge.magnitude;
            if (length3D < 1e-12f || length2D < 1e-12f)
                return uvs[p];

            float scale = length2D / length3D;
            float along = Vector3.Dot(pr, pq) / length3D * scale;
            float height = Vector3.Cross(pq, pr).magnitude / length3D * scale;
            Vector2 direction = edge / length2D;
            // Perpendicular to the left of p->q: r there makes (p, q, r) counter-clockwise.
            Vector2 left = new Vector2(-direction.y, direction.x);
            return uvs[p] + direction * along + left * (winding < 0f ? -height : height);
        }
    }
}
