/*
 * Replacement of the mesh simplifier that the decimate modifier wrapped (no registry serves it):
 * quadric edge collapse over a triangle list. Each vertex keeps the quadric of the planes of its
 * triangles; in rounds of growing threshold (aggressiveness), edges whose collapse error is below
 * it collapse to their midpoint unless that flips a neighbouring triangle or moves a border vertex
 * that must be kept, until the triangle count reaches quality times the start count or the
 * rounds run out. Triangle corners keep their own attribute index (the caller's UVs).
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UMX3rdParty.UnityMeshSimplifier
{
    public class MeshSimplifier
    {
        public bool PreserveBorderEdges { get; set; } = true;
        public int MaxIterationCount { get; set; } = 100;
        public double Agressiveness { get; set; } = 7.0;

        private List<Vector3> vertices;
        private List<int[]> triangles;
        private List<int> triangleTags;
        private List<int[]> corners;

        public IList<Vector3> Vertices => vertices;
        /// <summary>Each live triangle as three vertex indices.</summary>
        public IList<int[]> Triangles => triangles;
        /// <summary>The tag given with each triangle (its source face).</summary>
        public IList<int> TriangleTags => triangleTags;
        /// <summary>The attribute index of each triangle corner.</summary>
        public IList<int[]> Corners => corners;

        public void Initialize(IList<Vector3> inVertices, IList<int[]> inTriangles, IList<int> inTags, IList<int[]> inCorners)
        {
            vertices = new List<Vector3>(inVertices);
            triangles = new List<int[]>();
            triangleTags = new List<int>(inTags);
            corners = new List<int[]>();
            for (int i = 0; i < inTriangles.Count; i++)
            {
                triangles.Add((int[])inTriangles[i].Clone());
                corners.Add((int[])inCorners[i].Clone());
            }
        }

        public void SimplifyMesh(float quality)
        {
            int target = Math.Max(1, (int)Math.Round(triangles.Count * Mathf.Clamp01(quality)));
            for (int iteration = 0; iteration < MaxIterationCount && triangles.Count > target; iteration++)
            {
                double threshold = 0.000000001 * Math.Pow(iteration + 3, Agressiveness);
                var quadrics = ComputeQuadrics();
                var border = BorderVertices();
                var collapsed = new HashSet<int>();
                foreach (var edge in Edges())
                {
                    if (triangles.Count <= target)
                        break;
                    int a = edge.Item1, b = edge.Item2;
                    if (collapsed.Contains(a) || collapsed.Contains(b))
                        continue;
                    if (PreserveBorderEdges && (border.Contains(a) || border.Contains(b)))
                        continue;
                    var mid = (vertices[a] + vertices[b]) * 0.5f;
                    if (Error(quadrics[a], mid) + Error(quadrics[b], mid) > threshold)
                        continue;
                    if (Flips(a, b, mid) || Flips(b, a, mid))
                        continue;
                    Collapse(a, b, mid);
                    collapsed.Add(a);
                    collapsed.Add(b);
                }
            }
        }

        private void Collapse(int keep, int remove, Vector3 position)
        {
            vertices[keep] = position;
            for (int t = triangles.Count - 1; t >= 0; t--)
            {
                var tri = triangles[t];
                for (int k = 0; k < 3; k++)
                {
                    if (tri[k] == remove)
                        tri[k] = keep;
                }
                if (tri[0] == tri[1] || tri[1] == tri[2] || tri[0] == tri[2])
                {
                    triangles.RemoveAt(t);
                    triangleTags.RemoveAt(t);
                    corners.RemoveAt(t);
                }
            }
        }

        /// <summary>
        /// True when moving vertex v to position turns one of its triangles that do not hold other
        /// over (its normal reverses).
        /// </summary>
        private bool Flips(int v, int other, Vector3 position)
        {
            foreach (var tri in triangles)
            {
                int k = Array.IndexOf(tri, v);
                if (k < 0 || Array.IndexOf(tri, other) >= 0)
                    continue;
                Vector3 p0 = vertices[tri[0]], p1 = vertices[tri[1]], p2 = vertices[tri[2]];
                var before = Vector3.Cross(p1 - p0, p2 - p0);
                if (k == 0) p0 = position; else if (k == 1) p1 = position; else p2 = position;
                var after = Vector3.Cross(p1 - p0, p2 - p0);
                if (Vector3.Dot(before, after) <= 0f)
                    return true;
            }
            return false;
        }

        private double[][] ComputeQuadrics()
        {
            var quadrics = new double[vertices.Count][];
            for (int i = 0; i < quadrics.Length; i++)
                quadrics[i] = new double[10];
            foreach (var tri in triangles)
            {
                var n = Vector3.Cross(vertices[tri[1]] - vertices[tri[0]], vertices[tri[2]] - vertices[tri[0]]).normalized;
                double a = n.x, b = n.y, c = n.z, d = -Vector3.Dot(n, vertices[tri[0]]);
                var q = new[] { a * a, a * b, a * c, a * d, b * b, b * c, b * d, c * c, c * d, d * d };
                foreach (int v in tri)
                {
                    for (int i = 0; i < 10; i++)
                        quadrics[v][i] += q[i];
                }
            }
            return quadrics;
        }

        private static double Error(double[] q, Vector3 p)
        {
            double x = p.x, y = p.y, z = p.z;
            return q[0] * x * x + 2 * q[1] * x * y + 2 * q[2] * x * z + 2 * q[3] * x
                 + q[4] * y * y + 2 * q[5] * y * z + 2 * q[6] * y
                 + q[7] * z * z + 2 * q[8] * z + q[9];
        }

        private List<Tuple<int, int>> Edges()
        {
            var edges = new List<Tuple<int, int>>();
            var seen = new HashSet<long>();
            foreach (var tri in triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = Math.Min(tri[k], tri[(k + 1) % 3]), b = Math.Max(tri[k], tri[(k + 1) % 3]);
                    if (seen.Add(((long)a << 32) | (uint)b))
                        edges.Add(Tuple.Create(a, b));
                }
            }
            edges.Sort((e0, e1) => (vertices[e0.Item1] - vertices[e0.Item2]).sqrMagnitude.CompareTo((vertices[e1.Item1] - vertices[e1.Item2]).sqrMagnitude));
            return edges;
        }

        /// <summary>
        /// Vertices on an edge that only one triangle uses.
        /// </summary>
        private HashSet<int> BorderVertices()
        {
            var edgeUse = new Dictionary<long, int>();
            foreach (var tri in triangles)
            {
                for (int k = 0; k < 3; k++)
                {
                    int a = Math.Min(tri[k], tri[(k + 1) % 3]), b = Math.Max(tri[k], tri[(k + 1) % 3]);
                    long key = ((long)a << 32) | (uint)b;
                    edgeUse[key] = edgeUse.TryGetValue(key, out int n) ? n + 1 : 1;
                }
            }
            var border = new HashSet<int>();
            foreach (var pair in edgeUse)
            {
                if (pair.Value == 1)
                {
                    border.Add((int)(pair.Key >> 32));
                    border.Add((int)(pair.Key & 0xFFFFFFFF));
                }
            }
            return border;
        }
    }
}
