/*
 * Builds a triangle soup from an EdMesh or a Unity submesh, then answers rectangle, lasso and
 * projected-view selection queries with a packed bitmask holding one bit per triangle. Every
 * triangle gets three unshared vertices, and UV channel 1 carries its triangle index in x and its
 * source face id in y; hits are mapped back through that channel to faces, UV islands or grown
 * regions. Each hit test first compares bounding rects, then clips the triangle against the
 * rectangle or against trapezoids cut from the lasso polygon. A mask is baked into a texture with
 * BakePolygonMaskTexture, and DrawColor and EraseColor then render the mesh with that texture into
 * a render target.
 */
namespace Zenrovik.CyneZa.Runtime
{
    using System.Collections.Generic;
    using System;
    using UnityEngine;

    public class MeshSelection
    {
        Mesh m_Mesh;
        /// <summary>
        /// Three entries per triangle, in the same order as m_UVS, m_UVS2 and the mesh indices;
        /// triangles never share vertices.
        /// </summary>
        Vector3[] m_Vertices;
        Vector2[] m_UVS;
        /// <summary>
        /// Per-vertex (triangle index, face id); only y is read back, cast to int, from entry 3i to
        /// recover the face of triangle i.
        /// </summary>
        Vector2[] m_UVS2;
        /// <summary>
        /// One UV-space bounding rect per triangle, where index i covers vertices 3i to 3i+2; its
        /// length is the triangle count that sizes every mask.
        /// </summary>
        Rect[] m_UVBound;
        TextureMaskArray m_Texture;
        /// <summary>
        /// Null when built from a Unity Mesh, and GatherPolygon(rect, points) then sets
        /// per-triangle bits instead of whole faces; the island, isolate and face-set expansions
        /// read it and need it set.
        /// </summary>
        EdMesh edMesh;
        int materialIndex;
        /// <summary>
        /// Scratch for the signed distances of the polygon being clipped; a triangle cut by three
        /// half-planes has at most 6 vertices when the last step runs.
        /// </summary>
        private static float[] _d = new float[6];
        /// <summary>
        /// Ping-pong clip buffer whose outputs alternate between slots 0–5 and 6–12; the fourth
        /// clip of a 6-vertex polygon can yield 7 points, so 6 + 7 = 13 entries. Both buffers are
        /// static, so clipping calls must not run concurrently.
        /// </summary>
        private static Vector2[] _v1 = new Vector2[13];

        /// <summary>
        /// A trapezoid band of the lasso polygon between y1 (bottom) and y2 (top); x1 and x2 are
        /// its left and right x at y1, and x3 and x4 are its left and right x at y2.
        /// </summary>
        private class SpanBlock
        {
            public float y1;
            public float y2;
            public float x3;
            public float x4;
            public float x1;
            public float x2;
            /// <summary>
            /// Line through (x1, y1) and (x3, y2) as a·x + b·y + c, positive on the inside of the
            /// band.
            /// </summary>
            public float lefta;
            public float leftb;
            public float leftc;
            /// <summary>
            /// Line through (x2, y1) and (x4, y2), signed so the inside of the band is positive as
            /// well.
            /// </summary>
            public float righta;
            public float rightb;
            public float rightc;
            public Rect bound;
        }

        public MeshSelection(EdMesh mesh, int materialIndex)
        {
            this.materialIndex = materialIndex;
            CreateMesh(mesh, materialIndex);
        }

        public MeshSelection(Mesh mesh, int materialIndex)
        {
            this.materialIndex = materialIndex;
            CreateMesh(mesh, materialIndex);
        }

        public void Dispose()
        {
            if (m_Texture != null)
            {
                m_Texture.Dispose();
                m_Texture = null;
            }

            if (m_Mesh != null)
            {
                // Destroy is not allowed outside play mode, so the editor path uses
                // DestroyImmediate.
                if (Application.isPlaying)
                    UnityEngine.Object.Destroy(m_Mesh);
                else
                    UnityEngine.Object.DestroyImmediate(m_Mesh);
                m_Mesh = null;
            }
        }

        /// <summary>
        /// Fan-triangulates each unwrapped face that uses the requested material; any other face
        /// produces no triangles and can never be selected.
        /// </summary>
        void CreateMesh(EdMesh edMesh, int materialIndex)
        {
            this.edMesh = edMesh;
            List<Vector3> verts = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector2> uvs2 = new List<Vector2>();
            List<int> tris = new List<int>();
            foreach (int faceid in new FaceIter(edMesh))
            {
                var face = new EdFaceHelper(edMesh, faceid);
                if (face.IsUnwrapped == false)
                    continue;

                if (face.MatID != materialIndex)
                    continue;

                int vertexsStart = verts.Count;
                foreach (int loopid in new FaceLoopIter(edMesh, faceid))
                {
                    var loop = new EdLoopHelper(edMesh, loopid);
                    var uv = new EdUVHelper(edMesh, loop.UVID);
                    // x is the index of the triangle this loop lands in: at a face's first loop
                    // verts.Count is three times the number of earlier triangles, so the first
                    // three loops share one index and each later loop starts a new triangle. y is
                    // the face id.
                    var uvPos = new Vector2(verts.Count / 3, faceid);
                    // From the fourth loop on, the face's first vertex and the previous vertex are
                    // repeated so the new loop closes the triangle (first, previous, new).
                    // Example: quad loops a, b, c, d become a, b, c then a, c, d, which is six
                    // vertices and two triangles.
                    if (verts.Count > vertexsStart + 2)
                    {
                        var vertex0 = verts[vertexsStart];
                        var uv0 = uvs[vertexsStart];
                        var vertex1 = verts[verts.Count - 1];
                        var uv1 = uvs[verts.Count - 1];
                        verts.Add(vertex0);
                        verts.Add(vertex1);
                        uvs.Add(uv0);
                        uvs.Add(uv1);
                        uvs2.Add(uvPos);
                        uvs2.Add(uvPos);
                    }

                    verts.Add(loop.VertexPos);
                    uvs.Add(uv.UV);
                    uvs2.Add(uvPos);
                }

                // Indices simply count up because every triangle owns its three vertices.
                for (int i = vertexsStart; i < verts.Count; i++)
                {
                    tris.Add(i);
                }
            }



            UpdateMesh(verts.ToArray(), uvs.ToArray(), uvs2.ToArray(), tris.ToArray());
        }

        /// <summary>
        /// Unrolls the submesh index list, read as triangles, so each index becomes its own vertex;
        /// x in UV1 is i / 3, the triangle index, and the face id in y is always 0.
        /// </summary>
        void CreateMesh(Mesh mesh, int materialIndex)
        {
            edMesh = null;
            List<Vector3> verts = new List<Vector3>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector2> uvs2 = new List<Vector2>();
            List<int> tris = new List<int>();
            int[] triangles = mesh.GetIndices(materialIndex);
            var vertices = mesh.vertices;
            var uv = mesh.uv;
            for (int i = 0; i < triangles.Length; i++)
            {
                int index = triangles[i];
                verts.Add(vertices[index]);
                uvs.Add(uv[index]);
                uvs2.Add(new Vector2(i / 3, 0));
                tris.Add(i);
            }
            UpdateMesh(verts.ToArray(), uvs.ToArray(), uvs2.ToArray(), tris.ToArray());
        }

        /// <summary>
        /// Builds per-triangle UV bounds from each group of three and uploads the arrays into a new
        /// Unity mesh; all arrays must have matching lengths that are a multiple of three.
        /// </summary>
        void UpdateMesh(Vector3[] vertices, Vector2[] uvs, Vector2[] uvs2, int[] triangles)
        {
            m_UVBound = new Rect[vertices.Length / 3];
            for (int i = 0; i < vertices.Length; i += 3)
            {
                var min = Vector2.Min(Vector2.Min(uvs[i], uvs[i + 1]), uvs[i + 2]);
                var max = Vector2.Max(Vector2.Max(uvs[i], uvs[i + 1]), uvs[i + 2]);
                m_UVBound[i / 3] = new Rect(min, max - min);
            }

            m_Vertices = vertices;
            m_UVS = uvs;
            m_UVS2 = uvs2;

            var m = new Mesh();
            m.SetVertices(m_Vertices);
            m.SetUVs(0, m_UVS);
            m.SetUVs(1, m_UVS2);
            // The vertex count equals the index count, so 65536 or more indices also means vertex
            // indices above 65535, which 16-bit indices cannot address; the format is set before
            // the triangles are assigned.
            m.indexFormat = triangles.Length >= 65536 ? UnityEngine.Rendering.IndexFormat.UInt32 : UnityEngine.Rendering.IndexFormat.UInt16;
            m.triangles = triangles;
            m_Mesh = m;
        }

        private Rect GetBound(Vector3 uv, Vector3 uv1, Vector3 uv2)
        {
            Vector2 min = new Vector2(Mathf.Min(uv.x, uv1.x, uv2.x), Mathf.Min(uv.y, uv1.y, uv2.y));
            Vector2 max = new Vector2(Mathf.Max(uv.x, uv1.x, uv2.x), Mathf.Max(uv.y, uv1.y, uv2.y));
            return new Rect(min, max - min);
        }

        /// <summary>
        /// Sutherland–Hodgman style clip of v[offset..offset+count) against one rect edge per step
        /// (bottom, top, left, right), recursing on the clipped result. It returns true when a
        /// polygon of at least three vertices survives all four steps and false as soon as any step
        /// leaves fewer. Points exactly on an edge count as inside.
        /// </summary>
        private static bool OverlapTest(Rect rect, Vector2[] v, int offset, int count, int step = 0)
        {
            if (step == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = v[offset + i].y - rect.yMin;
                }
            }
            else if (step == 1)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = rect.yMax - v[offset + i].y;
                }
            }
            else if (step == 2)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = v[offset + i].x - rect.xMin;
                }
            }
            else if (step == 3)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = rect.xMax - v[offset + i].x;
                }
            }


            // When the input is _v1 starting at slot 0, the output goes to slot 6, and otherwise
            // to slot 0, so a clip never overwrites the vertices it is still reading. Example:
            // step 0 reads the UV array and writes _v1[0..], step 1 writes _v1[6..], step 2 writes
            // _v1[0..] and step 3 writes _v1[6..].
            int ir = v == _v1 && offset == 0 ? 6 : 0;
            int size = 0;

            // Walks each edge j→i. A sign change adds the crossing point at t = d[j] / (d[j] −
            // d[i]), and vertex i is kept when it lies inside (d ≥ 0). Example: d[j] = 1 and d[i]
            // = −3 give t = 0.25.
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                if (_d[j] * _d[i] < 0)
                {
                    _v1[ir + size++] = Vector2.Lerp(v[offset + j], v[offset + i], _d[j] / (_d[j] - _d[i]));
                }

                if (_d[i] >= 0)
                {
                    _v1[ir + size++] = v[offset + i];
                }
            }

            if (size < 3)
                return false;

            // The right edge is the last half-plane, so any surviving polygon means the triangle
            // overlaps.
            if (step == 3)
                return true;

            return OverlapTest(rect, _v1, ir, size, step + 1);
        }

        /// <summary>
        /// True when child lies fully inside body, edges included; callers use it as a quick accept
        /// before clipping.
        /// </summary>
        private static bool Contains(Rect body, Rect child)
        {
            return child.xMin >= body.xMin &&
                child.xMax <= body.xMax &&
                child.yMin >= body.yMin &&
                child.yMax <= body.yMax;
        }

        /// <summary>
        /// Rotates a vector a quarter turn clockwise; for example (1, 0) becomes (0, −1).
        /// </summary>
        private static Vector2 Right(Vector2 v)
        {
            return new Vector2(v.y, -v.x);
        }

        /// <summary>
        /// Cuts the lasso polygon into horizontal trapezoids that can each be clip-tested as a
        /// convex region. Band limits are every vertex y plus every y where two edges cross. No
        /// edges cross inside a band, so sorting the bottom and top x values separately keeps each
        /// edge at the same rank, and consecutive pairs form the filled intervals (even-odd).
        /// Example: the square (0,0), (2,0), (2,2), (0,2) gives ys {0, 2}; its two vertical edges
        /// give x {0, 2} at both ends, which yields one block with x1 = x3 = 0 and x2 = x4 = 2.
        /// </summary>
        private SpanBlock[] SplitPolygon(Vector2[] points)
        {
            List<float> ys = new List<float>();
            for (int i = 0; i < points.Length; i++)
            {
                // The y values are compared exactly, so nearly equal values become separate, very
                // thin bands.
                if (ys.IndexOf(points[i].y) == -1)
                {
                    ys.Add(points[i].y);
                }
            }

            for (int i = 0; i < points.Length; i++)
            {
                Vector2 v1 = points[i];
                Vector2 v2 = points[(i + 1) % points.Length];
                // n is perpendicular to edge i and c = n·v1, so n·p − c is zero on that edge's
                // line and changes sign across it.
                var n = Right(v2 - v1);
                var c = Vector2.Dot(n, v1);
                var ymin = Mathf.Min(v1.y, v2.y);
                var ymax = Mathf.Max(v1.y, v2.y);

                for (int j = i + 1; j < points.Length; j++)
                {
                    Vector2 v3 = points[j];
                    Vector2 v4 = points[(j + 1) % points.Length];
                    var ymin2 = Mathf.Min(v3.y, v4.y);
                    var ymax2 = Mathf.Max(v3.y, v4.y);

                    // Only edge pairs with overlapping y ranges can cross inside both; a shared
                    // endpoint gives a zero product and is not counted as a crossing.
                    if (ymin2 < ymax && ymax2 > ymin)
                    {
                        var dis = Vector2.Dot(n, v3) - c;
                        var dis2 = Vector2.Dot(n, v4) - c;

                        if (dis * dis2 < 0)
                        {
                            // The crossing's y along edge j; it is kept only when it lies strictly
                            // inside edge i's y range.
                            var medy = Mathf.Lerp(v3.y, v4.y, dis / (dis - dis2));
                            if (medy > ymin && medy < ymax)
                            {
                                if (ys.IndexOf(medy) == -1)
                                    ys.Add(medy);
                            }
                        }
                    }
                }
            }

            ys.Sort();

            var spanlist = new List<SpanBlock>();

            for (int i = 0; i < ys.Count - 1; i++)
            {
                var ymin = ys[i];
                var ymax = ys[i + 1];
                List<float> posl = new List<float>();
                List<float> posr = new List<float>();
                for (int u = 0, v = points.Length - 1; u < points.Length; v = u++)
                {
                    float ymin2 = Mathf.Min(points[u].y, points[v].y);
                    float ymax2 = Mathf.Max(points[u].y, points[v].y);
                    // The strict comparisons skip horizontal edges, which also keeps the lerp
                    // divisor points[v].y − points[u].y from being zero. Each edge that spans the
                    // band adds its x at the band's bottom and at its top.
                    if (ymin2 < ymax && ymax2 > ymin)
                    {
                        float x1 = Mathf.Lerp(points[u].x, points[v].x, (ymin - points[u].y) / (points[v].y - points[u].y));
                        float x2 = Mathf.Lerp(points[u].x, points[v].x, (ymax - points[u].y) / (points[v].y - points[u].y));
                        posr.Add(x2);
                        posl.Add(x1);
                    }
                }

                posr.Sort();
                posl.Sort();

                // Pairs 0–1, 2–3 and so on bound the inside intervals; the k + 1 < Count test
                // ignores an odd leftover value.
                for (int k = 0; k + 1 < posr.Count; k += 2)
                {
                    SpanBlock spanBlock = new SpanBlock();
                    spanBlock.y1 = ymin;
                    spanBlock.y2 = ymax;
                    spanBlock.x1 = posl[k];
                    spanBlock.x2 = posl[k + 1];
                    spanBlock.x3 = posr[k];
                    spanBlock.x4 = posr[k + 1];

                    var xmin = Mathf.Min(spanBlock.x1, spanBlock.x2, spanBlock.x3, spanBlock.x4);
                    var xmax = Mathf.Max(spanBlock.x1, spanBlock.x2, spanBlock.x3, spanBlock.x4);
                    spanBlock.bound = new Rect(xmin, ymin, xmax - xmin, ymax - ymin);

                    // With lefta = y2 − y1 > 0, points to the right of the left side give positive
                    // values. In the square example lefta = 2, leftb = 0 and leftc = 0, so (1, 1)
                    // gives 2.
                    spanBlock.lefta = spanBlock.y2 - spanBlock.y1;
                    spanBlock.leftb = -(spanBlock.x3 - spanBlock.x1);
                    spanBlock.leftc = -(spanBlock.lefta * spanBlock.x1 + spanBlock.leftb * spanBlock.y1);

                    // The opposite sign makes points to the left of the right side positive. In
                    // the square example righta = −2, rightb = 0 and rightc = 4, so (1, 1) again
                    // gives 2.
                    spanBlock.righta = -(spanBlock.y2 - spanBlock.y1);
                    spanBlock.rightb = spanBlock.x4 - spanBlock.x2;
                    spanBlock.rightc = -(spanBlock.righta * spanBlock.x2 + spanBlock.rightb * spanBlock.y1);

                    spanlist.Add(spanBlock);
                }
            }

            return spanlist.ToArray();
        }

        /// <summary>
        /// Evaluates a·x + b·y + c, the side test for the lines stored in SpanBlock.
        /// </summary>
        static private float Distance(float a, float b, float c, Vector2 p)
        {
            return p.x * a + p.y * b + c;
        }

        /// <summary>
        /// Uses the same clip-and-recurse scheme as the rect version, but its four half-planes are
        /// the band's bottom, top, left side and right side, so the triangle is tested against the
        /// exact trapezoid.
        /// </summary>
        private static bool OverlapTest(SpanBlock span, Vector2[] v, int offset, int count, int step = 0)
        {
            if (step == 0)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = v[offset + i].y - span.y1;
                }
            }
            else if (step == 1)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = span.y2 - v[offset + i].y;
                }
            }
            else if (step == 2)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = Distance(span.lefta, span.leftb, span.leftc, v[offset + i]);
                }
            }
            else if (step == 3)
            {
                for (int i = 0; i < count; i++)
                {
                    _d[i] = Distance(span.righta, span.rightb, span.rightc, v[offset + i]);
                }
            }


            int ir = v == _v1 && offset == 0 ? 6 : 0;
            int size = 0;

            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                if (_d[j] * _d[i] < 0)
                {
                    _v1[ir + size++] = Vector2.Lerp(v[offset + j], v[offset + i], _d[j] / (_d[j] - _d[i]));
                }

                if (_d[i] >= 0)
                {
                    _v1[ir + size++] = v[offset + i];
                }
            }

            if (size < 3)
                return false;

            if (step == 3)
                return true;

            return OverlapTest(span, _v1, ir, size, step + 1);
        }

        /// <summary>
        /// True if the triangle overlaps any trapezoid; the bounding-rect check skips the clip for
        /// bands that cannot touch it.
        /// </summary>
        private static bool OverlapTest(SpanBlock[] span, Rect bound, Vector2[] v, int offset, int count)
        {
            for (int i = 0; i < span.Length; i++)
            {
                if (span[i].bound.Overlaps(bound))
                {
                    if (OverlapTest(span[i], v, offset, count, 0))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests triangles in UV space. The rect is always a coarse filter; with points null it is
        /// also the selection shape, and otherwise the lasso trapezoids decide. The mask packs one
        /// bit per triangle, eight per byte with the lowest bit first, and its size is rounded up
        /// to whole 32-triangle words. Example: 40 triangles give (40 + 31) / 32 * 4 = 8 bytes, and
        /// triangle 9 is bit 1 of byte 1.
        /// </summary>
        public byte[] GatherPolygon(Rect rect, Vector2[] points)
        {
            // When built from an EdMesh, hits are collected as face ids and turned into a mask of
            // every triangle in those faces, so touching one triangle of a quad selects both.
            bool isIsland = edMesh != null;
            byte[] ret = isIsland ? null : new byte[((m_UVBound.Length + 31) / 32) * 4];
            var selectedFaceIDs = new HashSet<int>();

            SpanBlock[] spans = null;
            if (points != null)
            {
                spans = SplitPolygon(points);
            }

            for (int i = 0; i < m_UVBound.Length; i += 8)
            {
                byte mask = 0;
                for (int j = 0; j < 8 && i + j < m_UVBound.Length; j++)
                {
                    if (rect.Overlaps(m_UVBound[i + j]))
                    {
                        if ((points == null && (Contains(rect, m_UVBound[i + j]) || OverlapTest(rect, m_UVS, (i + j) * 3, 3)))
                            || (points != null && OverlapTest(spans, m_UVBound[i + j], m_UVS, (i + j) * 3, 3)))
                        {
                            if (isIsland)
                            {
                                selectedFaceIDs.Add((int)m_UVS2[(i + j) * 3].y);
                            }
                            else
                            {
                                mask |= (byte)(1 << j);
                            }
                        }
                    }
                }

                if (isIsland == false)
                {
                    ret[i / 8] = mask;
                }
            }

            if (isIsland)
            {
                return GatherPolygon(selectedFaceIDs);
            }

            return ret;
        }

        /// <summary>
        /// Finds the faces whose UV triangles touch the rect, then widens the selection either to
        /// connected faces (isolated) or to whole UV islands; both expansions read edMesh, so this
        /// needs an instance built from an EdMesh.
        /// </summary>
        public byte[] GatherIslandPolygon(Rect rect, bool isolated)
        {
            var selectedFaceIDs = new HashSet<int>();

            for (int i = 0; i < m_UVBound.Length; i++)
            {
                if (rect.Overlaps(m_UVBound[i]))
                {
                    if (Contains(rect, m_UVBound[i]) || OverlapTest(rect, m_UVS, (i) * 3, 3))
                    {
                        selectedFaceIDs.Add((int)m_UVS2[i * 3].y);
                    }
                }
            }

            if (isolated)
                return GatherIsolatePolygon(selectedFaceIDs);
            else
                return GatherIslandPolygon(selectedFaceIDs);
        }

        /// <summary>
        /// Same as the UV version, but it tests vertex positions projected through tm into 2D,
        /// optionally keeping only front-facing triangles and the faces listed in filtered_faces.
        /// </summary>
        public byte[] GatherIslandPolygon(Rect rect, Matrix4x4 tm, bool isolated, int[] filtered_faces, bool frontonly)
        {
            var selectedFaceIDs = new HashSet<int>();
            Vector2[] poly = new Vector2[3];
            HashSet<int> filter = new HashSet<int>();

            if (filtered_faces != null)
            {
                filter = new HashSet<int>();
                for (int i = 0, cnt = filtered_faces.Length; i < cnt; i++)
                {
                    filter.Add(filtered_faces[i]);
                }
            }

            for (int i = 0; i < m_UVBound.Length; i++)
            {
                Vector2 v0 = Projection(m_Vertices[i * 3], tm);
                Vector2 v1 = Projection(m_Vertices[i * 3 + 1], tm);
                Vector2 v2 = Projection(m_Vertices[i * 3 + 2], tm);
                Vector2 min = Vector2.Min(Vector2.Min(v0, v1), v2);
                Vector2 max = Vector2.Max(Vector2.Max(v0, v1), v2);
                Rect bound = new Rect(min, max - min);
                if (rect.Overlaps(bound))
                {
                    poly[0] = v0;
                    poly[1] = v1;
                    poly[2] = v2;
                    if (Contains(rect, bound) || OverlapTest(rect, poly, 0, 3))
                    {
                        if (frontonly)
                        {
                            var a = v1 - v0;
                            var b = v2 - v0;
                            // Keeps only triangles whose projected cross product is negative. For
                            // example v0 = (0,0), v1 = (0,1), v2 = (1,0) gives 0·0 − 1·1 = −1 and
                            // is kept, while the reverse order gives +1 and is skipped; zero-area
                            // projections are skipped too.
                            if (!(a.x * b.y - a.y * b.x < 0))
                                continue;
                        }

                        if (filtered_faces != null)
                        {
                            // The filter runs after the hit test, so faces outside the list are
                            // tested and then dropped.
                            if (filter.Contains((int)m_UVS2[i * 3].y) == false)
                            {
                                continue;
                            }
                        }

                        selectedFaceIDs.Add((int)m_UVS2[i * 3].y);
                    }
                }
            }

            if (isolated)
                return GatherIsolatePolygon(selectedFaceIDs);
            else
                return GatherIslandPolygon(selectedFaceIDs);
        }

        /// <summary>
        /// Refreshes the mesh cache and UV islands first so island ids match the current mesh, then
        /// maps each hit face to its island on UV channel 0 and unions in every face of those
        /// islands; an island that comes back null adds nothing beyond the hit faces.
        /// </summary>
        private byte[] GatherIslandPolygon(HashSet<int> selectedFaceIDs)
        {
            HashSet<int> masterUVIslandIDs = new HashSet<int>();

            HashSet<int> selectedUVIslandFaces = new HashSet<int>();
            edMesh.MeshCache.UpdateAllCache();
            edMesh.MeshCache.UpdateAllUVIslandNew();
            foreach (int faceID in selectedFaceIDs)
            {
                masterUVIslandIDs.Add(edMesh.MeshCache.GetFaceUVIslandID(faceID, 0));
                selectedUVIslandFaces.Add(faceID);
            }

            foreach (int uvIslandID in masterUVIslandIDs)
            {
                var masterUVIsland = edMesh.MeshCache.GetUVIslands(edMesh, uvIslandID);
                if (masterUVIsland == null)
                    continue;

                selectedUVIslandFaces.UnionWith(masterUVIsland);
            }

            return GatherPolygon(selectedUVIslandFaces);
        }

        /// <summary>
        /// Sets the bit of every triangle whose stored face id is in the set, using the same layout
        /// as the other mask builders.
        /// </summary>
        private byte[] GatherPolygon(HashSet<int> faceIDs)
        {
            byte[] ret = new byte[((m_UVBound.Length + 31) / 32) * 4];
            for (int i = 0; i < m_UVBound.Length; i += 8)
            {
                byte mask = 0;
                for (int j = 0; j < 8 && i + j < m_UVBound.Length; j++)
                {
                    int currentFaceID = (int)m_UVS2[(i + j) * 3].y;
                    if (faceIDs.Contains(currentFaceID))
                    {
                        mask |= (byte)(1 << j);
                    }
                }

                ret[i / 8] = mask;
            }
            return ret;
        }

        /// <summary>
        /// Grows the selection pass by pass: each pass expands every face not yet expanded through
        /// FaceGrowTracker and adds the new neighbours after the loop, because a HashSet cannot
        /// change while it is enumerated. It stops when a pass adds nothing, or after 1,000,000
        /// visited neighbours, where it logs an error and returns what it has so far. The caller's
        /// set is grown in place.
        /// </summary>
        private byte[] GatherIsolatePolygon(HashSet<int> isolateSelectedFaceIDs)
        {
            int counter = 0;
            List<int> increasedFaceIDs = new List<int>();
            HashSet<int> hasCalculated = new HashSet<int>();

            do
            {
                increasedFaceIDs.Clear();
                foreach (var srcFaceID in isolateSelectedFaceIDs)
                {
                    if (hasCalculated.Contains(srcFaceID) == false)
                    {
                        foreach (int dstFaceID in new FaceGrowTracker(edMesh, srcFaceID))
                        {
                            if (isolateSelectedFaceIDs.Contains(dstFaceID) == false)
                            {
                                increasedFaceIDs.Add(dstFaceID);
                            }

                            counter++;
                        }

                        hasCalculated.Add(srcFaceID);
                    }
                }

                foreach (var increasedFaceID in increasedFaceIDs)
                {
                    isolateSelectedFaceIDs.Add(increasedFaceID);
                }

                if (counter > 1000000)
                {
                    Debug.LogError("Isolate Select Error");
                    break;
                }
            }
            while (increasedFaceIDs.Count > 0);

            return GatherPolygon(isolateSelectedFaceIDs);
        }

        /// <summary>
        /// Each value is used directly as a bit index into the triangle mask, with no lookup
        /// through UV1; for example 10 sets bit 2 of byte 1. A value past the end of the mask
        /// throws.
        /// </summary>
        public byte[] GatherPolygon(int[] facelist)
        {
            byte[] ret = new byte[((m_UVBound.Length + 31) / 32) * 4];

            for (int i = 0; i < facelist.Length; i++)
            {
                int fid = facelist[i];
                ret[fid / 8] |= (byte)(1 << (fid & 7));
            }

            return ret;
        }

        /// <summary>
        /// Creates the mask texture on first use and reuses it afterwards; DrawColor and EraseColor
        /// read m_Texture, so a bake must happen before either is called.
        /// </summary>
        public void BakePolygonMaskTexture(byte[] polygonlist)
        {
            if (m_Texture == null)
            {
                m_Texture = new TextureMaskArray();
            }

            m_Texture.BakeTexture(polygonlist);
        }

        /// <summary>
        /// Applies the full 4x4 transform with w = 1 and divides by the resulting w, so a
        /// projection matrix gives perspective-divided 2D positions.
        /// </summary>
        static Vector2 Projection(Vector3 vtx, Matrix4x4 tm)
        {
            var vtx4 = (tm * new Vector4(vtx.x, vtx.y, vtx.z, 1.0f));
            return new Vector2(vtx4.x / vtx4.w, vtx4.y / vtx4.w);
        }

        /// <summary>
        /// View-space counterpart of GatherPolygon(rect, points): it projects each triangle with tm
        /// and skips faces outside filtered_faces before projecting. In polygon mode it expands
        /// hits to whole faces instead of setting triangle bits, with the same mask layout.
        /// </summary>
        public byte[] GatherPolygon(Rect rect, Matrix4x4 tm, Vector2[] points, int[] filtered_faces, bool polygonmode)
        {
            byte[] ret = polygonmode ? null : new byte[((m_UVBound.Length + 31) / 32) * 4];
            HashSet<int> polygonFilter = new HashSet<int>();
            SpanBlock[] spans = null;
            if (points != null)
            {
                spans = SplitPolygon(points);
            }

            HashSet<int> filter = null;

            if (filtered_faces != null)
            {
                filter = new HashSet<int>();
                for (int i = 0, cnt = filtered_faces.Length; i < cnt; i++)
                {
                    filter.Add(filtered_faces[i]);
                }
            }

            Vector2[] poly = new Vector2[3];

            for (int i = 0; i < m_UVBound.Length; i += 8)
            {
                byte mask = 0;
                for (int j = 0; j < 8 && i + j < m_UVBound.Length; j++)
                {
                    if (filter != null)
                    {
                        if (filter.Contains((int)m_UVS2[(i + j) * 3].y) == false)
                        {
                            continue;
                        }
                    }

                    Vector2 v0 = Projection(m_Vertices[(i + j) * 3], tm);
                    Vector2 v1 = Projection(m_Vertices[(i + j) * 3 + 1], tm);
                    Vector2 v2 = Projection(m_Vertices[(i + j) * 3 + 2], tm);

                    Vector2 min = Vector2.Min(Vector2.Min(v0, v1), v2);
                    Vector2 max = Vector2.Max(Vector2.Max(v0, v1), v2);
                    Rect bound = new Rect(min, max - min);
                    if (rect.Overlaps(bound))
                    {
                        poly[0] = v0;
                        poly[1] = v1;
                        poly[2] = v2;
                        if ((points == null && (Contains(rect, bound) || OverlapTest(rect, poly, 0, 3))) || (points != null && OverlapTest(spans, bound, poly, 0, 3)))
                        {
                            if (polygonmode)
                            {
                                polygonFilter.Add((int)m_UVS2[(i + j) * 3].y);
                            }
                            else
                            {
                                mask |= (byte)(1 << j);
                            }
                        }
                    }
                }

                if (polygonmode == false)
                {
                    ret[i / 8] = mask;
                }
            }

            if (polygonmode)
            {
                return GatherPolygon(polygonFilter);
            }

            return ret;
        }


        /// <summary>
        /// Draws the mesh with shader pass 7 into target, binding the baked mask texture and the
        /// color; the active render texture is saved and restored around the draw. DrawMeshNow uses
        /// the pass set just before it, so SetPass has to come after the material setup.
        /// </summary>
        public void DrawColor(Material material, RenderTexture target, Color color)
        {
            var backup = RenderTexture.active;
            Graphics.SetRenderTarget(target);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
            material.SetInt("_SrcAlphaBlend", (int)UnityEngine.Rendering.BlendMode.One);
            material.SetTexture("_BitMaskTex", m_Texture.Texture);
            material.SetColor("_Color", color);
            material.SetPass(7);
            Graphics.DrawMeshNow(m_Mesh, Matrix4x4.identity, 0);
            Graphics.SetRenderTarget(backup);
        }

        /// <summary>
        /// Does the same draw as DrawColor, but with both source blend factors set to Zero and an
        /// opaque black color.
        /// </summary>
        public void EraseColor(Material material, RenderTexture target)
        {
            var backup = RenderTexture.active;
            Graphics.SetRenderTarget(target);
            material.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            material.SetInt("_SrcAlphaBlend", (int)UnityEngine.Rendering.BlendMode.Zero);
            material.SetTexture("_BitMaskTex", m_Texture.Texture);
            material.SetColor("_Color", new Color(0, 0, 0, 1));
            material.SetPass(7);
            Graphics.DrawMeshNow(m_Mesh, Matrix4x4.identity, 0);
            Graphics.SetRenderTarget(backup);
        }
    }
}
