/*
 * Stand-in for the mesh simplifier library that the decimate modifier wrapped (its copy lived under
 * UMX3rdParty.UnityMeshSimplifier): a small quadric edge-collapse simplifier written for this project.
 * It takes triangles over shared vertices, with one UV on each triangle corner and one tag (say, a
 * face's material) on each triangle, and collapses edges, cheapest first by the summed squared
 * distance to the planes around both ends (the kept vertex goes to the best point of the edge), until
 * the triangle count comes down to quality times the count it began with, or MaxIterationCount passes
 * are done. A pass collapses at most 1 / (1 + Agressiveness) of the triangles still to remove, so a
 * higher Agressiveness orders the collapses more finely.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMX3rdParty.UnityMeshSimplifier
{
    [Serializable]
    public struct SimplificationOptions
    {
        /// <summary>Border vertices are never moved or removed.</summary>
        public bool PreserveBorderEdges;
        /// <summary>Vertices whose corners carry more than one UV are never moved or removed.</summary>
        public bool PreserveUVSeamEdges;
        /// <summary>A collapse that turns a triangle over in UV space is refused.</summary>
        public bool PreserveUVFoldoverEdges;
        /// <summary>The bend across an edge adds to the cost of collapsing it.</summary>
        public bool PreserveSurfaceCurvature;
        /// <summary>Vertices at the same position are joined before simplifying.</summary>
        public bool EnableSmartLink;
        public int MaxIterationCount;
        public float Agressiveness;
    }

    public sealed class MeshSimplifier
    {
        const float FlipLimit = 0.2f;

        public SimplificationOptions SimplificationOptions;

        /// <summary>Vertex positions, read by SimplifyMesh and replaced with the ones left.</summary>
        public Vector3[] Vertices;
        /// <summary>Three indices into Vertices for each triangle.</summary>
        public int[] Triangles;
        /// <summary>One UV for each triangle corner (three a triangle), or null.</summary>
        public Vector2[] UVs;
        /// <summary>One value for each triangle that it keeps, or null.</summary>
        public int[] TriangleTags;

        List<int>[] vertexTriangles;
        double[][] quadrics;
        bool[] deleted;
        bool[] locked;

        public void SimplifyMesh(float quality)
        {
            int triangleCount = Triangles.Length / 3;
            if (UVs == null)
                UVs = new Vector2[Triangles.Length];
            if (TriangleTags == null)
                TriangleTags = new int[triangleCount];
            if (SimplificationOptions.EnableSmartLink)
                LinkVertices();

            deleted = new bool[triangleCount];
            int alive = triangleCount;
            int target = Mathf.Clamp(Mathf.RoundToInt(triangleCount * quality), 0, triangleCount);

            BuildAdjacency();
            ComputeQuadrics();
            ComputeLocks();

            var touched = new bool[Vertices.Length];
            for (int pass = 0; pass < SimplificationOptions.MaxIterationCount && alive > target; pass++)
            {
                int passLimit = Math.Max(1, (int)((alive - target) / (1.0 + Math.Max(0f, SimplificationOptions.Agressiveness))));
                int removed = 0;
                Array.Clear(touched, 0, touched.Length);
                foreach (var candidate in Candidates())
                {
                    if (removed >= passLimit || alive - removed <= target)
                        break;
                    if (touched[candidate.a] || touched[candidate.b])
                        continue;
                    removed += Collapse(candidate, touched);
                }
                if (removed == 0)
                    break;
                alive -= removed;
                BuildAdjacency();
            }

            Compact();
        }

        struct Candidate
        {
            public int a;
            public int b;
            public Vector3 position;
            public double cost;
        }

        List<Candidate> Candidates()
        {
            var candidates = new List<Candidate>();
            var seen = new HashSet<(int, int)>();
            for (int t = 0; t < deleted.Length; t++)
            {
                if (deleted[t])
                    continue;
                for (int k = 0; k < 3; k++)
                {
                    int a = Triangles[t * 3 + k], b = Triangles[t * 3 + (k + 1) % 3];
                    if (a == b || seen.Add(a < b ? (a, b) : (b, a)) == false)
                        continue;
                    if (locked[a] && locked[b])
                        continue;
                    if (locked[b])
                        (a, b) = (b, a);

                    var q = Sum(quadrics[a], quadrics[b]);
                    Vector3 position = locked[a] ? Vertices[a] : Optimal(q, Vertices[a], Vertices[b]);
                    double cost = Error(q, position);
                    if (SimplificationOptions.PreserveSurfaceCurvature)
                        cost += Bend(a, b) * (Vertices[a] - Vertices[b]).sqrMagnitude;
                    candidates.Add(new Candidate { a = a, b = b, position = position, cost = cost });
                }
            }
            candidates.Sort((x, y) => x.cost.CompareTo(y.cost));
            return candidates;
        }

        /// <summary>Moves a to the candidate's position and joins b into it; returns the triangles removed.</summary>
        int Collapse(Candidate c, bool[] touched)
        {
            int a = c.a, b = c.b;
            var shared = new List<int>();
            var neighboursA = new HashSet<int>();
            foreach (int t in vertexTriangles[a])
            {
                if (HasVertex(t, b))
                    shared.Add(t);
                for (int k = 0; k < 3; k++)
                    neighboursA.Add(Triangles[t * 3 + k]);
            }
            // Only the vertices across the shared triangles may neighbour both ends, or the mesh would pinch.
            var common = new HashSet<int>();
            foreach (int t in vertexTriangles[b])
                for (int k = 0; k < 3; k++)
                {
                    int v = Triangles[t * 3 + k];
                    if (v != a && v != b && neighboursA.Contains(v))
                        common.Add(v);
                }
            if (shared.Count == 0 || common.Count > shared.Count)
                return 0;

            float t01 = Along(Vertices[a], Vertices[b], c.position);
            var newUVs = new Dictionary<int, Vector2>();
            foreach (int v in new[] { a, b })
            {
                foreach (int t in vertexTriangles[v])
                {
                    if (shared.Contains(t))
                        continue;
                    int corner = CornerOf(t, v);
                    Vector2 uvA = v == a ? UVs[corner] : OtherEndUV(shared, a, b, UVs[corner]);
                    Vector2 uvB = v == b ? UVs[corner] : OtherEndUV(shared, b, a, UVs[corner]);
                    newUVs[corner] = Vector2.Lerp(uvA, uvB, t01);
                    if (Flips(t, corner, c.position, newUVs[corner]))
                        return 0;
                }
            }

            foreach (var pair in newUVs)
            {
                UVs[pair.Key] = pair.Value;
                Triangles[pair.Key] = a;
            }
            foreach (int t in shared)
                deleted[t] = true;
            Vertices[a] = c.position;
            quadrics[a] = Sum(quadrics[a], quadrics[b]);
            locked[a] |= locked[b];
            foreach (int v in new[] { a, b })
                foreach (int t in vertexTriangles[v])
                    for (int k = 0; k < 3; k++)
                        touched[Triangles[t * 3 + k]] = true;
            touched[b] = true;
            return shared.Count;
        }

        /// <summary>The UV at end 'other' in a shared triangle whose corner at 'end' has the given UV (the same UV chart).</summary>
        Vector2 OtherEndUV(List<int> shared, int other, int end, Vector2 uvAtEnd)
        {
            foreach (int t in shared)
            {
                if (UVs[CornerOf(t, end)] == uvAtEnd)
                    return UVs[CornerOf(t, other)];
            }
            return uvAtEnd;
        }

        bool Flips(int t, int corner, Vector3 position, Vector2 uv)
        {
            int k = corner - t * 3;
            Vector3 p1 = Vertices[Triangles[t * 3 + (k + 1) % 3]], p2 = Vertices[Triangles[t * 3 + (k + 2) % 3]];
            Vector3 before = Vector3.Cross(p1 - Vertices[Triangles[corner]], p2 - Vertices[Triangles[corner]]);
            Vector3 after = Vector3.Cross(p1 - position, p2 - position);
            if (after.sqrMagnitude <= 1e-20f || Vector3.Dot(before.normalized, after.normalized) < FlipLimit)
                return true;
            if (SimplificationOptions.PreserveUVFoldoverEdges)
            {
                Vector2 u1 = UVs[t * 3 + (k + 1) % 3], u2 = UVs[t * 3 + (k + 2) % 3];
                if (Cross(u1 - UVs[corner], u2 - UVs[corner]) * Cross(u1 - uv, u2 - uv) < 0f)
                    return true;
            }
            return false;
        }

        static float Cross(Vector2 x, Vector2 y)
        {
            return x.x * y.y - x.y * y.x;
        }

        static float Along(Vector3 a, Vector3 b, Vector3 p)
        {
            Vector3 ab = b - a;
            float lengthSqr = ab.sqrMagnitude;
            return lengthSqr > 0f ? Mathf.Clamp01(Vector3.Dot(p - a, ab) / lengthSqr) : 0f;
        }

        /// <summary>0 for a flat edge up to 1 for a folded one; 0 on a border.</summary>
        float Bend(int a, int b)
        {
            var normals = new List<Vector3>();
            foreach (int t in vertexTriangles[a])
                if (HasVertex(t, b))
                    normals.Add(Normal(t));
            return normals.Count == 2 ? (1f - Vector3.Dot(normals[0], normals[1])) * 0.5f : 0f;
        }

        bool HasVertex(int t, int v)
        {
            return Triangles[t * 3] == v || Triangles[t * 3 + 1] == v || Triangles[t * 3 + 2] == v;
        }

        int CornerOf(int t, int v)
        {
            for (int k = 0; k < 3; k++)
                if (Triangles[t * 3 + k] == v)
                    return t * 3 + k;
            return -1;
        }

        Vector3 Normal(int t)
        {
            Vector3 p0 = Vertices[Triangles[t * 3]];
            return Vector3.Cross(Vertices[Triangles[t * 3 + 1]] - p0, Vertices[Triangles[t * 3 + 2]] - p0).normalized;
        }

        void LinkVertices()
        {
            var first = new Dictionary<(float, float, float), int>();
            for (int i = 0; i < Triangles.Length; i++)
            {
                Vector3 p = Vertices[Triangles[i]];
                if (first.TryGetValue((p.x, p.y, p.z), out int v))
                    Triangles[i] = v;
                else
                    first.Add((p.x, p.y, p.z), Triangles[i]);
            }
        }

        void BuildAdjacency()
        {
            vertexTriangles = new List<int>[Vertices.Length];
            for (int v = 0; v < Vertices.Length; v++)
                vertexTriangles[v] = new List<int>();
            for (int t = 0; t < deleted.Length; t++)
            {
                if (deleted[t])
                    continue;
                for (int k = 0; k < 3; k++)
                    vertexTriangles[Triangles[t * 3 + k]].Add(t);
            }
        }

        /// <summary>Each vertex sums the planes of its triangles, weighted by area, and the planes standing on its border edges.</summary>
        void ComputeQuadrics()
        {
            quadrics = new double[Vertices.Length][];
            for (int v = 0; v < Vertices.Length; v++)
                quadrics[v] = new double[10];
            for (int t = 0; t < deleted.Length; t++)
            {
                Vector3 p0 = Vertices[Triangles[t * 3]];
                Vector3 cross = Vector3.Cross(Vertices[Triangles[t * 3 + 1]] - p0, Vertices[Triangles[t * 3 + 2]] - p0);
                Vector3 n = cross.normalized;
                var plane = PlaneQuadric(n, p0, cross.magnitude * 0.5);
                for (int k = 0; k < 3; k++)
                {
                    int a = Triangles[t * 3 + k], b = Triangles[t * 3 + (k + 1) % 3];
                    quadrics[a] = Sum(quadrics[a], plane);
                    if (EdgeTriangleCount(a, b) == 1)
                    {
                        Vector3 edge = Vertices[b] - Vertices[a];
                        var side = PlaneQuadric(Vector3.Cross(edge, n).normalized, Vertices[a], edge.sqrMagnitude);
                        quadrics[a] = Sum(quadrics[a], side);
                        quadrics[b] = Sum(quadrics[b], side);
                    }
                }
            }
        }

        void ComputeLocks()
        {
            locked = new bool[Vertices.Length];
            var uvOfVertex = new Dictionary<int, Vector2>();
            for (int t = 0; t < deleted.Length; t++)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = Triangles[t * 3 + k], b = Triangles[t * 3 + (k + 1) % 3];
                    if (SimplificationOptions.PreserveBorderEdges && EdgeTriangleCount(a, b) == 1)
                        locked[a] = locked[b] = true;
                    if (SimplificationOptions.PreserveUVSeamEdges)
                    {
                        if (uvOfVertex.TryGetValue(a, out Vector2 uv) && uv != UVs[t * 3 + k])
                            locked[a] = true;
                        uvOfVertex[a] = UVs[t * 3 + k];
                    }
                }
            }
        }

        int EdgeTriangleCount(int a, int b)
        {
            int count = 0;
            foreach (int t in vertexTriangles[a])
                if (HasVertex(t, b))
                    count++;
            return count;
        }

        /// <summary>Drops removed and degenerate triangles and unused vertices.</summary>
        void Compact()
        {
            var map = new int[Vertices.Length];
            for (int v = 0; v < map.Length; v++)
                map[v] = -1;
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var uvs = new List<Vector2>();
            var tags = new List<int>();
            for (int t = 0; t < deleted.Length; t++)
            {
                int a = Triangles[t * 3], b = Triangles[t * 3 + 1], c = Triangles[t * 3 + 2];
                if (deleted[t] || a == b || b == c || c == a)
                    continue;
                for (int k = 0; k < 3; k++)
                {
                    int v = Triangles[t * 3 + k];
                    if (map[v] == -1)
                    {
                        map[v] = vertices.Count;
                        vertices.Add(Vertices[v]);
                    }
                    triangles.Add(map[v]);
                    uvs.Add(UVs[t * 3 + k]);
                }
                tags.Add(TriangleTags[t]);
            }
            Vertices = vertices.ToArray();
            Triangles = triangles.ToArray();
            UVs = uvs.ToArray();
            TriangleTags = tags.ToArray();
        }

        // A quadric is the symmetric 4x4 matrix of (x, y, z, 1) kept as its upper triangle:
        // [0 1 2 3 / 4 5 6 / 7 8 / 9].
        static double[] PlaneQuadric(Vector3 n, Vector3 point, double weight)
        {
            double a = n.x, b = n.y, c = n.z, d = -Vector3.Dot(n, point);
            return new[]
            {
                weight * a * a, weight * a * b, weight * a * c, weight * a * d,
                weight * b * b, weight * b * c, weight * b * d,
                weight * c * c, weight * c * d,
                weight * d * d,
            };
        }

        static double[] Sum(double[] x, double[] y)
        {
            var sum = new double[10];
            for (int i = 0; i < 10; i++)
                sum[i] = x[i] + y[i];
            return sum;
        }

        static double Error(double[] q, Vector3 p)
        {
            double x = p.x, y = p.y, z = p.z;
            return q[0] * x * x + 2 * q[1] * x * y + 2 * q[2] * x * z + 2 * q[3] * x
                 + q[4] * y * y + 2 * q[5] * y * z + 2 * q[6] * y
                 + q[7] * z * z + 2 * q[8] * z + q[9];
        }

        /// <summary>
        /// The point of the edge with the least error: where the point of least error falls on the edge, or
        /// else the better of the two ends and their middle. Staying on the edge keeps the UVs linear.
        /// </summary>
        static Vector3 Optimal(double[] q, Vector3 a, Vector3 b)
        {
            var candidates = new List<Vector3> { a, b, (a + b) * 0.5f };
            double det = q[0] * (q[4] * q[7] - q[5] * q[5]) - q[1] * (q[1] * q[7] - q[5] * q[2]) + q[2] * (q[1] * q[5] - q[4] * q[2]);
            if (Math.Abs(det) > 1e-12)
            {
                // Solves the 3x3 system by Cramer's rule against the right-hand side -(q3, q6, q8).
                double r0 = -q[3], r1 = -q[6], r2 = -q[8];
                double x = (r0 * (q[4] * q[7] - q[5] * q[5]) - q[1] * (r1 * q[7] - q[5] * r2) + q[2] * (r1 * q[5] - q[4] * r2)) / det;
                double y = (q[0] * (r1 * q[7] - r2 * q[5]) - r0 * (q[1] * q[7] - q[5] * q[2]) + q[2] * (q[1] * r2 - r1 * q[2])) / det;
                double z = (q[0] * (q[4] * r2 - q[5] * r1) - q[1] * (q[1] * r2 - r1 * q[2]) + r0 * (q[1] * q[5] - q[4] * q[2])) / det;
                candidates.Add(a + (b - a) * Along(a, b, new Vector3((float)x, (float)y, (float)z)));
            }
            Vector3 best = a;
            foreach (var p in candidates)
                if (Error(q, p) < Error(q, best))
                    best = p;
            return best;
        }
    }
}
