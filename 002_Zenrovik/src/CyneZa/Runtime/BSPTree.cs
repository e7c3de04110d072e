/*
 * Builds a binary space partitioning tree from the faces of an EdMesh, then uses it to cut
 * polygons against the regions its planes bound. Create collects face loops into a flat list in
 * which each polygon is its vertex count followed by that many vertex IDs. CreateNode then
 * recursively picks a plane and sorts the polygons to its negative (down) and positive (upper)
 * side. ClipPolygon pushes a caller's polygon, in the same count-prefixed format over caller-owned
 * position and UV lists, down the tree and drops pieces that reach a null child on the side chosen
 * by clipInner. It then welds, repairs and merges the surviving pieces and splits non-convex
 * results into convex ones. All helpers draw scratch integer lists from one static pool.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Create must run before ClipPolygon; until then rootNode is null, so ClipRecur returns false
    /// at once and ClipPolygon reports no clipping.
    /// </summary>
    public class BSPTree
    {
        // const
        const float Epsilon = 0.0001f;

        // var
        private Node rootNode;

        // properties
        private AABB boundBox;
        /// <summary>
        /// Assigned only at the end of Create, from the positions of every face-loop vertex that
        /// Create visited.
        /// </summary>
        public AABB BoundBox { get { return boundBox; } }

        /// <summary>
        /// One splitting plane with two subtrees: downNode for geometry at negative signed distance
        /// from the plane, upperNode for positive distance. A null child is a leaf that ClipRecur
        /// may empty out.
        /// </summary>
        private class Node
        {
            public Plane plane;
            public Node downNode;
            public Node upperNode;
        }

        // methods
        public bool Intersects(AABB b)
        {
            // A coarse test against the stored box only; the tree itself is not walked.
            return boundBox.IsIntersectBox(b);
        }

        /// <summary>
        /// Gathers every face as a count-prefixed polygon, splitting faces that are not flat into
        /// triangles, then builds the tree over them. A triangle 5,6,7 followed by a flat quad
        /// 1,2,3,4 becomes [3,5,6,7,4,1,2,3,4].
        /// </summary>
        public void Create(EdMesh edMesh)
        {
            List<int> polygons = new List<int>();
            AABB boundBox = new AABB();
            boundBox.Reset();
            List<int> ids = new List<int>();
            // For each face, ids receives the loop's vertex IDs in loop order, and the box grows
            // by each loop vertex position.
            foreach (int face in new FaceIter(edMesh))
            {
                ids.Clear();
                foreach (int l in EdMeshIter.FaceLoop(edMesh, face))
                {
                    int edge = edMesh.LoopPool.GetEdgeID(l);
                    EdLoopHelper loopHelper = new EdLoopHelper(edMesh, l);
                    int manifoldVert = loopHelper.VertexID;
                    ids.Add(manifoldVert);
                    boundBox.Add(loopHelper.VertexPos);
                }
                bool concave = false;
                // Faces with three vertices are flat by definition, so only larger faces are
                // tested against the plane of their first three vertices.
                if (ids.Count > 3)
                {
                    Vector3 p0 = GetVertices(edMesh, ids[0]);
                    Vector3 p1 = GetVertices(edMesh, ids[1]);
                    Vector3 p2 = GetVertices(edMesh, ids[2]);
                    Vector3 n = Vector3.Cross(p1 - p0, p2 - p0);
                    Plane plane = new Plane(n * (1f / n.magnitude), p0);
                    for (int i = 3; i < ids.Count && !concave; i++)
                    {
                        float d = plane.GetDistanceToPoint(GetVertices(edMesh, ids[i]));
                        // Any vertex farther than Epsilon from that plane marks the face as not
                        // flat, and the loop stops early.
                        if (d < -Epsilon || d > Epsilon)
                        {
                            concave = true;
                        }
                    }
                }
                if (!concave)
                {
                    // A flat face is kept whole: its count, then its IDs.
                    polygons.Add(ids.Count);
                    polygons.AddRange(ids);
                }
                else
                {
                    // Fan split from the first vertex, so a face with IDs a,b,c,d,e becomes
                    // [3,a,b,c, 3,a,c,d, 3,a,d,e]: count − 2 triangles.
                    for (int i = 2; i < ids.Count; i++)
                    {
                        polygons.Add(3);
                        polygons.Add(ids[0]);
                        polygons.Add(ids[i - 1]);
                        polygons.Add(ids[i]);
                    }
                }
            }

            // Starts empty and receives the intersection points Split creates; polygons refer to
            // them with negative IDs.
            List<Vector3> vertices = new List<Vector3>();
            rootNode = CreateNode(edMesh, vertices, polygons);
            // The field is written only after the whole tree exists; until then the local box
            // shadows it.
            this.boundBox = boundBox;
        }

        private static Vector3 GetVertices(EdMesh edMesh, int vertexID)
        {
            return edMesh.VertexPool.GetPos(vertexID);
        }

        /// <summary>
        /// Non-negative IDs are mesh vertices; negative IDs index the intersection list, so −1 maps
        /// to vertices[0] and −3 to vertices[2].
        /// </summary>
        private static Vector3 GetVertices(EdMesh edMesh, List<Vector3> vertices, int vertexID)
        {
            if (vertexID >= 0) return GetVertices(edMesh, vertexID);
            return vertices[-vertexID - 1];
        }

        /// <summary>
        /// Builds one node and recurses on both sides. The list must be non-empty, and its first
        /// polygon must have three or more vertices, because its first three define the default
        /// plane.
        /// </summary>
        private Node CreateNode(EdMesh edMesh, List<Vector3> vertices, List<int> polygons, int lv = 0)
        {
            // The bounds start as a zero-size box at the first vertex and are grown over every
            // vertex of every polygon, while pcount counts the polygons.
            Bounds b = new Bounds(GetVertices(edMesh, vertices, polygons[1]), Vector3.zero);
            // count
            int pcount = 0;
            for (var v = 0; v < polygons.Count;)
            {
                int pn = polygons[v];
                for (int k = 0; k < pn; k++) b.Encapsulate(GetVertices(edMesh, vertices, polygons[v + 1 + k]));
                v += 1 + pn;
                pcount++;
            }

            // Get Plane
            int offset = 0;
            List<int> downNode = new List<int>();
            List<int> upperNode = new List<int>();
            Node node = new Node();
            Vector3 p0 = GetVertices(edMesh, vertices, polygons[offset + 1 + 0]);
            Vector3 p1 = GetVertices(edMesh, vertices, polygons[offset + 1 + 1]);
            Vector3 p2 = GetVertices(edMesh, vertices, polygons[offset + 1 + 2]);
            Vector3 n = Vector3.Cross(p1 - p0, p2 - p0);
            // The default plane is the plane of the first polygon, normalised by hand.
            node.plane = new Plane(n * (1f / n.magnitude), p0);
            // Passing offset 0 skips the first polygon. It lies in this plane, so it belongs to
            // neither child and stays represented by this node alone. couppn is the number of
            // polygons that ended up above.
            int couppn = Split(edMesh, vertices, polygons, node.plane, downNode, upperNode, offset);

            // adjust Plane (split count > 75%of polygon count, or split count < 75%of polygon count)
            if ((pcount > 100 && (couppn > pcount * 0.75f || couppn < pcount * 0.75f))
                || (pcount > 64 && (couppn > pcount * 0.90f || couppn < pcount * 0.90f))
                || (pcount > 16 && (couppn == 0 || couppn == pcount)))
            {
                // Reached when the first-polygon plane is rejected. With more than 16 polygons
                // that happens when all or none of them land above. With more than 64 or 100
                // polygons it happens whenever the upper count is not exactly 90% or 75% of the
                // total. The replacement plane passes through the centre of the bounds, across the
                // longest axis: size (4,2,1) picks right, while (1,3,3) picks forward because y is
                // not greater than z.
                if (b.size.x > b.size.y && b.size.x > b.size.z) node.plane = new Plane(Vector3.right, b.center);
                else node.plane = new Plane((b.size.y > b.size.z) ? Vector3.up : Vector3.forward, b.center);
                // Both side lists are refilled from scratch by the second split.
                downNode.Clear();
                upperNode.Clear();
                // With −1 no polygon is skipped. Polygons lying within Epsilon of the axis plane
                // still go to neither side, and the returned count is no longer used.
                couppn = Split(edMesh, vertices, polygons, node.plane, downNode, upperNode, -1);
            }

            // Recursion ends on a side that received nothing, leaving a null child; lv only
            // carries the depth.
            node.downNode = downNode.Count > 0 ? CreateNode(edMesh, vertices, downNode, lv + 1) : null;
            node.upperNode = upperNode.Count > 0 ? CreateNode(edMesh, vertices, upperNode, lv + 1) : null;
            return node;
        }

        /// <summary>
        /// Sorts each count-prefixed polygon to the down or upper list by the signed distance of
        /// its vertices, cutting polygons that straddle the plane. New intersection points are
        /// appended to vertices. Returns how many polygons went to the upper list.
        /// </summary>
        private int Split(EdMesh edMesh, List<Vector3> vertices, List<int> polygons, Plane plane, List<int> downNode, List<int> upperNode, int skipoffset)
        {
            // Holds each vertex's distance for the cutting pass; it is replaced by a larger array
            // whenever a polygon has more than its current length.
            float[] temp = new float[8];
            int upperpolygon = 0;
            int lowerpolygon = 0;
            for (int offset = 0; offset < polygons.Count;)
            {
                int count = polygons[offset];
                if (count > temp.Length) temp = new float[count];
                int sign = 0;
                // The skipped polygon never sets a bit, so sign stays 0 for it.
                if(skipoffset != offset)
                {
                    for (int v = 0; v < count; v++)
                    {
                        float d = plane.GetDistanceToPoint(GetVertices(edMesh, vertices, polygons[offset + 1 + v]));
                        temp[v] = d;
                        // Bit 1 means some vertex is below −Epsilon and bit 2 means some vertex is
                        // above +Epsilon, so 3 means the polygon straddles the plane.
                        if (d < -Epsilon) sign |= 1;
                        else if (d > Epsilon) sign |= 2;
                    }
                }

                // A sign of 0 (every vertex within Epsilon, or the skipped polygon) matches no
                // branch, so that polygon is left out of both lists.
                if (sign == 1)
                {
                    // The loop runs through count inclusive, so the count header is copied along
                    // with the IDs.
                    for (int v = 0; v <= count; v++) downNode.Add(polygons[offset + v]);
                    lowerpolygon++;
                }
                else if (sign == 2)
                {
                    for (int v = 0; v <= count; v++) upperNode.Add(polygons[offset + v]);
                    upperpolygon++;
                }
                else if (sign == 3)
                {
                    List<int> downList = AllocTempList();
                    List<int> upperList = AllocTempList();
                    // 交点処理
                    for (int v = 0; v < count; v++)
                    {
                        int v2 = (v + 1) % count;
                        int p0 = polygons[offset + 1 + v];
                        int p1 = polygons[offset + 1 + v2];
                        float p0d = temp[v];
                        float p1d = temp[v2];

                        // A vertex within Epsilon of the plane passes both tests and goes into
                        // both halves, so the halves share it.
                        if (p0d > -Epsilon) upperList.Add(p0);
                        if (p0d < Epsilon) downList.Add(p0);
                        // Only edges whose ends are strictly on opposite sides by at least Epsilon
                        // get an intersection point.
                        if ((p0d >= Epsilon && p1d <= -Epsilon) || (p1d >= Epsilon && p0d <= -Epsilon))
                        {
                            // The lerp factor is the fraction of the edge before the crossing:
                            // distances 2 and −1 give 2/(2+1) = 2/3 of the way from p0 to p1.
                            Vector3 point = Vector3.Lerp(GetVertices(edMesh, vertices, p0), GetVertices(edMesh, vertices, p1), p0d / (p0d - p1d));
                            int verticesid;
                            for (verticesid = 0; verticesid < vertices.Count; verticesid++)
                            {
                                // Exact equality reuses a point already made, so two polygons cut
                                // along the same edge get the same negative ID.
                                if (vertices[verticesid] == point)
                                {
                                    break;
                                }
                            }
                            if (verticesid == vertices.Count)
                            {
                                vertices.Add(point);
                            }
                            // Stored as −index−1, so the first intersection point becomes −1,
                            // matching the decoding in GetVertices.
                            upperList.Add(-verticesid - 1);
                            downList.Add(-verticesid - 1);
                        }
                    }

                    // A half with fewer than three vertices has no area and is dropped.
                    if (downList.Count >= 3)
                    {
                        downNode.Add(downList.Count);
                        downNode.AddRange(downList);
                        lowerpolygon++;
                    }
                    if (upperList.Count >= 3)
                    {
                        upperNode.Add(upperList.Count);
                        upperNode.AddRange(upperList);
                        upperpolygon++;
                    }

                    ReleaseList(downList);
                    ReleaseList(upperList);
                }
                offset += 1 + count;
            }

            return upperpolygon;
        }

        /// <summary>
        /// Clips the first count-prefixed polygon of polygons, whose indices refer to vertices and
        /// the parallel uvs list. New cut points are appended to both lists. On true, polygons is
        /// replaced by the clipped, welded, merged and convex-split pieces. On false it is left as
        /// it was.
        /// </summary>
        public bool ClipPolygon(List<Vector3> vertices, List<Vector2> uvs, List<int> polygons, bool clipInner, bool includeOnPolygon)
        {
            List<int> splitedlines = new List<int>();
            // Indices at or above this count are points created during this call; the cleanup
            // passes touch only those.
            int vertexCount = vertices.Count;
            // The first polygon's normal, taken before clipping, is the projection plane used
            // later to split non-convex pieces in 2D.
            Vector3 planeNormal = AnyPlaneNormal(vertices, polygons, 1, polygons[0]);

            if (ClipRecur(rootNode, vertices, uvs, polygons, 0, clipInner, splitedlines, vertexCount, includeOnPolygon, 0))
            {
                // The cleanup order matters. Welding first makes coincident cut points share one
                // index. Then redundant cut points on straight runs are dropped, and cut points
                // lying on a neighbour's edge are inserted into that neighbour, so adjacent pieces
                // share whole edges before merging.
                WeldVertex(vertices, polygons, vertexCount);
                EliminatePointOnLine(vertices, polygons, vertexCount);
                AddMissingPointOnEdge(vertices, polygons, vertexCount);

                // Every pair of pieces sharing an edge run is merged, convex or not; only when
                // something merged are the straight-run points removed again and non-convex
                // results split.
                if (MergePolygon(vertices, polygons, false))
                {
                    EliminatePointOnLine(vertices, polygons, vertexCount);
                    DecomposePolygon(vertices, polygons, planeNormal);
                }
                return true;
            }
            else return false;
        }

        /// <summary>
        /// Slices the polygon at offset by this node's plane and recurses into the children with
        /// each side's pieces. Returns true if anything below was discarded; only then is polygon
        /// overwritten with the surviving pieces.
        /// </summary>
        static bool ClipRecur(Node node, List<Vector3> vertices, List<Vector2> uvs, List<int> polygon, int offset, 
            bool clipInner, List<int> splitbuf, int vertexCount, bool includeOnPolygon, int level)
        {
            if (polygon.Count == 0 || node == null) return false;

            List<int> downNode = AllocTempList();
            List<int> upperNode = AllocTempList();
            List<int> edge = AllocTempList();

            // Only the single polygon at offset is sliced. splitbuf collects every cut point of
            // the whole clip so that shared edges reuse points. edge receives the cut points of
            // this slice.
            SlicePolygon(vertices, uvs, polygon, offset, node.plane, downNode, upperNode, splitbuf, edge, includeOnPolygon);

            bool clipped = false;
            if (node.downNode != null)
            {
                // The child call rewrites downNode in place with its own surviving pieces when it
                // clips.
                if (downNode.Count > 0 && ClipRecur(node.downNode, vertices, uvs, downNode, 0, clipInner, splitbuf, vertexCount, includeOnPolygon, level + 1))
                {
                    clipped = true;
                }
            }
            else if (clipInner && downNode.Count > 0)
            {
                // With clipInner, pieces reaching a null down child are removed. Without
                // clipInner, pieces reaching a null upper child are removed instead (below).
                downNode.Clear();
                clipped = true;
            }
            if (node.upperNode != null)
            {
                if (upperNode.Count > 0 && ClipRecur(node.upperNode, vertices, uvs, upperNode, 0, clipInner, splitbuf, vertexCount, includeOnPolygon, level + 1))
                {
                    clipped = true;
                }
            }
            else if (!clipInner && upperNode.Count > 0)
            {
                upperNode.Clear();
                clipped = true;
            }

            // When nothing was removed, the slices are thrown away and the caller keeps the
            // unsplit polygon.
            if (clipped)
            {
                polygon.Clear();

                // Exactly two cut points with surviving pieces on both sides means the polygon was
                // cut once and both halves remain, so an upper piece can be glued back onto a down
                // piece along the cut.
                if (edge.Count >= 0 && downNode.Count > 0 && upperNode.Count > 0 && edge.Count == 2)
                {
                    // Deeper levels may have split the cut line further, so edge is first replaced
                    // by the two vertices on that line that one upper piece actually has.
                    CheckSplitedEdge(upperNode, edge, splitbuf);

                    for (int v = 0; v < downNode.Count;)
                    {
                        int count = downNode[v];
                        // Only the first down piece that accepts a merge is used.
                        if (MergeConvex(downNode, v, count, upperNode, edge[0], edge[1])) break;
                        v += 1 + count;
                    }
                }

                polygon.AddRange(downNode);
                polygon.AddRange(upperNode);

                if (edge.Count > 0)
                {
                    // Merging can leave cut points in the middle of straight runs; these are
                    // removed.
                    EliminatePointOnLine(vertices, polygon, vertexCount);
                }
            }

            // The lists return to the pool only after their contents were copied, because pooled
            // lists are cleared and handed out again.
            ReleaseList(edge);
            ReleaseList(downNode);
            ReleaseList(upperNode);

            return clipped;
        }

        /// <summary>
        /// Looks through the upper polygons for the first one that has exactly two vertices on the
        /// cut line: the edge ends themselves, or cut points derived from them. It then rewrites
        /// edge to those two, in that polygon's order; if none qualifies, edge is unchanged.
        /// </summary>
        static void CheckSplitedEdge(List<int> polygons, List<int> edge, List<int> splitbuf)
        {
            List<int> nodes = AllocTempList();
            int e1, e2;
            // Ordered so e1 < e2, matching the smaller-index-first order splitbuf uses for parent
            // pairs.
            if (edge[0] < edge[1])
            {
                e1 = edge[0];
                e2 = edge[1];
            }
            else
            {
                e1 = edge[1];
                e2 = edge[0];
            }

            for (int v = 0; v < polygons.Count;)
            {
                int count = polygons[v];
                nodes.Clear();
                for (int k = 0; k < count; k++)
                {
                    int p = polygons[v + 1 + k];
                    if (p ==  e1 || p == e2 || IsOnline(p, splitbuf, e1, e2))
                    {
                        nodes.Add(p);
                    }
                }

                if (nodes.Count == 2)
                {
                    edge.Clear();
                    edge.AddRange(nodes);
                    ReleaseList(nodes);
                    return;
                }

                v += 1 + count;
            }
            ReleaseList(nodes);
        }

        /// <summary>
        /// splitbuf is a series of 4-int records: new index, lower parent index, higher parent
        /// index, quantised rate. A point lies on the line if it was cut from an edge whose parents
        /// are e1 and e2, or points that are themselves on that line, checked recursively.
        /// </summary>
        static bool IsOnline(int p, List<int> splitbuf, int e1, int e2)
        {
            for (int v = 0; v < splitbuf.Count; v += 4)
            {
                if (p == splitbuf[v])
                {
                    int p1 = splitbuf[v + 1];
                    int p2 = splitbuf[v + 2];
                    if (p1 == e1 || IsOnline(p1, splitbuf, e1, e2))
                    {
                        if (p2 == e2 || IsOnline(p2, splitbuf, e1, e2)) return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// If the down polygon at offset has e1 and e2 as neighbours, an upper polygon containing
        /// the same edge in the opposite direction is spliced in. For example, down (3: A,P,Q) and
        /// upper (4: Q,P,B,C) give down (5: A,P,B,C,Q), and the upper polygon is removed.
        /// </summary>
        static bool MergeConvex(List<int> downNode, int offset, int count1, List<int> upperNode, int e1, int e2)
        {
            for (int k = 0; k < count1; k++)
            {
                int p1 = downNode[offset + 1 + k];
                if (p1 == e1 || p1 == e2)
                {
                    int p2 = downNode[offset + 1 + (k + 1) % count1];
                    if (p2 == e2 || p2 == e1)
                    {
                        for (int v = 0; v < upperNode.Count;)
                        {
                            int count2 = upperNode[v];
                            for (int k2 = 0; k2 < count2; k2++)
                            {
                                // The upper polygon must hold p1 with p2 just before it, meaning
                                // it runs the shared edge the other way; same-direction matches
                                // are ignored.
                                if (upperNode[v + 1 + k2] == p1 && upperNode[v + 1 + (k2 + count2 - 1) % count2] == p2)
                                {
                                    // The upper polygon's count2 − 2 vertices other than p1 and p2
                                    // are inserted after p1, walking forward from p1, so they land
                                    // between p1 and p2.
                                    downNode[offset] += count2 - 2;
                                    for (int i = 1; i < count2 - 1; i++)
                                    {
                                        downNode.Insert(offset + 1 + k + i, upperNode[v + 1 + (k2 + i) % count2]);
                                    }
                                    upperNode.RemoveRange(v, 1 + count2);
                                    return true;
                                }
                            }
                            v += 1 + count2;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Splits one polygon by a plane, writing real vertices and UVs for the crossing points.
        /// Returns true only when it actually cut the polygon in two; otherwise the whole polygon
        /// goes to one side.
        /// </summary>
        static bool SlicePolygon(List<Vector3> vertices, List<Vector2> uvs, List<int> polygon, int offset, Plane plane, 
            List<int> downNode, List<int> upperNode, List<int> splitbuff, List<int> edge, bool includeOnPolygon)
        {
            int count = polygon[offset];

            // Signed distances per vertex are reused by the cutting pass to classify each edge
            // end.
            float[] temp = new float[count];
            int sign = 0;
            for (int v = 0; v < count; v++)
            {
                float d = plane.GetDistanceToPoint(vertices[polygon[offset + 1 + v]]);
                temp[v] = d;
                if (d < -Epsilon) sign |= 1;
                else if (d > Epsilon) sign |= 2;
            }

            if (sign != 3)
            {
                if (sign == 0)
                {
                    // A polygon lying in the plane goes down when includeOnPolygon is set and up
                    // otherwise, so it counts as inside or outside respectively.
                    sign = includeOnPolygon ? 1 : 2;
                }
                if (sign == 1)
                {
                    for (int v = 0; v <= count; v++) downNode.Add(polygon[offset + v]);
                }
                else if (sign == 2)
                {
                    for (int v = 0; v <= count; v++) upperNode.Add(polygon[offset + v]);
                }
                return false;
            }

            else
            {
                List<int> downList = AllocTempList();
                List<int> upperList = AllocTempList();

                for (int v = 0; v < count; v++)
                {
                    int v2 = (v + 1) % count;
                    float p0 = temp[v];
                    float p1 = temp[v2];
                    // Vertices within Epsilon of the plane are added to both halves.
                    if (p0 > -Epsilon) upperList.Add(polygon[offset + 1 + v]);
                    if (p0 < Epsilon) downList.Add(polygon[offset + 1 + v]);

                    if ((p0 >= Epsilon && p1 <= -Epsilon) || (p1 >= Epsilon && p0 <= -Epsilon))
                    {
                        int pid0 = polygon[offset + 1 + v];
                        int pid1 = polygon[offset + 1 + v2];
                        // The factor is measured from the lower index, so the same edge cut from
                        // either direction gives the same key. Going from 7 to 3 at 0.25 is stored
                        // as 3 to 7 at 0.75.
                        float uvrate = p0 / (p0 - p1);
                        if (pid1 < pid0)
                        {
                            int t = pid0;
                            pid0 = pid1;
                            pid1 = t;
                            uvrate = 1f - uvrate;
                        }
                        // The factor is quantised to 1/4096 steps for matching, so 0.75 gives
                        // 3072. Nearly equal cuts on one edge then share a vertex.
                        int rate = (int)(uvrate * 0x1000);

                        int sb = -1;
                        for (int i = 0; i < splitbuff.Count; i+=4)
                        {
                            if (splitbuff[i + 1] == pid0 && splitbuff[i + 2] == pid1 && splitbuff[i + 3] == rate)
                            {
                                sb = splitbuff[i];
                                break;
                            }
                        }

                        if (sb == -1)
                        {
                            // A new position and UV are both interpolated, keeping uvs parallel to
                            // vertices; the UV is lerped as a Vector3 and stored back as a
                            // Vector2.
                            Vector3 newVec = Vector3.Lerp(vertices[pid0], vertices[pid1], uvrate);
                            int newIndex = vertices.Count;
                            vertices.Add(newVec);
                            uvs.Add(Vector3.Lerp(uvs[pid0], uvs[pid1], uvrate));
                            sb = newIndex;

                            splitbuff.Add(sb);
                            splitbuff.Add(pid0);
                            splitbuff.Add(pid1);
                            splitbuff.Add(rate);
                        }

                        // Every crossing is recorded in edge. A single straight cut through a
                        // polygon yields two entries, which ClipRecur checks for.
                        edge.Add(sb);
                        upperList.Add(sb);
                        downList.Add(sb);
                    }
                }

                // A half needs three or more vertices to be kept.
                if (downList.Count >= 3)
                {
                    downNode.Add(downList.Count);
                    downNode.AddRange(downList);
                }
                if (upperList.Count >= 3)
                {
                    upperNode.Add(upperList.Count);
                    upperNode.AddRange(upperList);
                }

                ReleaseList(downList);
                ReleaseList(upperList);
                return true;
            }
        }

        // 多角形同じ直線状にある頂点が存在する場合、多角形を切ったときの交点により同じ位置に頂点が
        // 配置されるため、その頂点を多角形から削除する
        static void EliminatePointOnLine(List<Vector3> vertices, List<int> polygon, int vertexCount)
        {
            // Only points created during this clip (index ≥ vertexCount) can be removed; original
            // vertices stay even when they are collinear.
            for (int v = 0; v < polygon.Count;)
            {
                int count = polygon[v];
                for (int k = 0; k < count; k++)
                {
                    if (polygon[v + 1 + k] >= vertexCount)
                    {
                        Vector3 p = vertices[polygon[v + 1 + k]];
                        Vector3 v1 = vertices[polygon[v + 1 + (k + 1) % count]];
                        Vector3 v2 = vertices[polygon[v + 1 + (k + count - 1) % count]];

                        if (TestOnLine(v1, v2, p))
                        {
                            // After a removal the header is decremented and k steps back, so the
                            // vertex now in that slot is tested against its new neighbours.
                            count--;
                            polygon[v] = count;
                            polygon.RemoveAt(v + 1 + k);
                            k--;
                        }
                    }
                }
                v += 1 + count;
            }
        }

        /// <summary>
        /// True when p lies strictly between v1 and v2 on their segment. For v1 (0,0,0), v2 (2,0,0)
        /// and p (1,0,0): d is 0.5, the distance is 0 and the cosine is 1.
        /// </summary>
        static bool TestOnLine(Vector3 v1, Vector3 v2, Vector3 p)
        {
            // d is p's projection parameter along v1→v2. Requiring 0 < d < 1 excludes the
            // endpoints, which also keeps the later division by |v1p| away from zero.
            float d = Vector3.Dot(p - v1, v2 - v1) / Vector3.Dot(v2 - v1, v2 - v1);
            // Besides the distance check, the cosine between v1→p and v1→v2 must exceed 0.9999.
            if (d > 0f && d < 1f && Vector3.Distance(v1 + (v2 - v1) * d, p) < Epsilon)
            {
                // 直線上にある
                // v1p.v1v2 / (|v1p| |v1v2|) : 1 ( 1 = 1 / cosθ)
                if (Vector3.Dot(p - v1, v2 - v1) * (1f / (Mathf.Sqrt(Vector3.Dot(v2 - v1, v2 - v1)) * Mathf.Sqrt(Vector3.Dot(p - v1, p - v1)))) > 0.9999f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the unit normal of the first corner (starting at offset) that is not collinear.
        /// If every corner is collinear, the last computed cross product is normalised instead.
        /// </summary>
        public static Vector3 AnyPlaneNormal(List<Vector3> vertices, List<int> polygon, int offset, int count)
        {
            Vector3 n = Vector3.zero;
            for (int k = 0; k < count; k++)
            {
                Vector3 p0 = vertices[polygon[offset + k]];
                Vector3 p1 = vertices[polygon[offset + (k + 1) % count]] - p0;
                Vector3 p2 = vertices[polygon[offset + (k + 2) % count]] - p0;
                // Dividing by both edge lengths gives the sine of the corner angle, so the Epsilon
                // test rejects nearly straight corners whatever their size.
                n = Vector3.Cross(p1, p2) * (1f / (Vector3.Magnitude(p1) * Vector3.Magnitude(p2)));
                if (Vector3.Magnitude(n) > Epsilon) break;
            }
            return n.normalized;
        }

        /// <summary>
        /// Maps each point created during this clip to the earliest vertex at the same position
        /// within Epsilon, then rewrites the polygons through that map. Polygons left with fewer
        /// than three vertices are removed.
        /// </summary>
        static void WeldVertex(List<Vector3> vertices, List<int> polygon, int vertexCount)
        {
            int[] weldIndex = new int[vertices.Count];
            for (int i = 0; i < vertices.Count; i++)
            {
                // Original vertices map to themselves; the search below stops at s = i when
                // nothing earlier matches.
                if (i < vertexCount) weldIndex[i] = i;
                else
                {
                    int s = 0;
                    for (; s < i; s++)
                    {
                        if (IsEqual(vertices[i], vertices[s]))
                            break;
                    }
                    weldIndex[i] = s;
                }
            }

            // polygonの同一頂点を削除、多角形の頂点数を減らす
            for (int v = 0; v < polygon.Count;)
            {
                int count = polygon[v];
                for (int k = 0; k < count; k++)
                {
                    int vi = weldIndex[polygon[v + 1 + k]];
                    // 重複
                    int dupIdx = 0;
                    // Earlier slots already hold welded indices, so a repeat is detected after
                    // remapping.
                    for (; dupIdx < k; dupIdx++)
                    {
                        if (polygon[v + 1 + dupIdx] == vi)
                            break;
                    }
                    if (dupIdx < k)
                    {
                        polygon[v] = count - 1;
                        polygon.RemoveAt(v + 1 + k);
                        count--;
                        k--;
                    }
                    else polygon[v + 1 + k] = vi;
                }

                // Removing the header plus the remaining IDs shifts the next polygon to v, so v
                // does not advance.
                if (count < 3)
                {
                    for (int i = 0; i < 1 + count; i++)
                    {
                        polygon.RemoveAt(v);
                    }
                }
                else v += 1 + count;
            }
        }

        /// <summary>
        /// The per-axis tests only reject early; the magnitude test is the one that decides.
        /// </summary>
        static bool IsEqual(Vector3 va, Vector3 vb)
        {
            var d = vb - va;
            return Mathf.Abs(d.x) < Epsilon && Mathf.Abs(d.y) < Epsilon && Mathf.Abs(d.z) < Epsilon && d.magnitude < Epsilon;
        }

        /// <summary>
        /// Inserts cut points into any polygon edge that passes through them, so two neighbouring
        /// pieces list the same vertices along their shared boundary. FindEdge needs this to match
        /// their edges during merging.
        /// </summary>
        static void AddMissingPointOnEdge(List<Vector3> vertices, List<int> polygons, int vertexCount)
        {
            List<int> idTable = new List<int>();
            for (int v = 0; v < polygons.Count;)
            {
                int count = polygons[v];
                for (int k = 0; k < count; k++)
                {
                    int p = polygons[v + 1 + k];
                    // Collects each distinct new point used by any polygon.
                    if (p >= vertexCount && idTable.IndexOf(p) == -1)
                    {
                        idTable.Add(p);
                    }
                }
                v += 1 + count;
            }

            for (int v = 0; v < polygons.Count;)
            {
                int count = polygons[v];
                int addCount = 0;
                for (int k = 0; k < count; k++)
                {
                    // The edge runs from the previous vertex to vertex k; an insertion at k places
                    // the point between them.
                    int v1 = polygons[v + 1 + (k + count - 1) % count];
                    int v2 = polygons[v + 1 + k % count];
                    for (int i = 0; i < idTable.Count; i++)
                    {
                        int p = idTable[i];
                        if (p != v1 && p != v2 && TestOnLine(vertices[v1], vertices[v2], vertices[p]))
                        {
                            // k steps back so the shorter edge from the previous vertex to the
                            // inserted point is tested again before moving on.
                            polygons.Insert(v + 1 + k, p);
                            count++;
                            addCount++;
                            polygons[v] = count;
                            k--;
                            break;
                        }
                    }
                }

                // A polygon that received points and fails the convexity test has its vertex order
                // rotated until the test passes.
                if (addCount > 0 && !IsConvex(vertices, polygons, v + 1, count))
                {
                    RotateConvex(vertices, polygons, v + 1, count);
                }

                v += 1 + count;
            }
        }

        /// <summary>
        /// Returns true when no corner turns against a reference normal taken from the first
        /// non-collinear corner; polygons of three or fewer vertices always pass.
        /// </summary>
        public static bool IsConvex(List<Vector3> vertices, List<int> polygon, int offset, int count, bool rotatable = false)
        {
            if (count > 3)
            {
                Vector3 n = Vector3.zero;
                int found = 0;
                for (int v = 0; v < count; v++)
                {
                    Vector3 p0 = vertices[polygon[offset + v]];
                    Vector3 p1 = vertices[polygon[offset + (v + 1) % count]] - p0;
                    Vector3 p2 = vertices[polygon[offset + (v + 2) % count]] - p0;
                    n = Vector3.Cross(p1, p2) * (1f / (Vector3.Magnitude(p1) * Vector3.Magnitude(p2)));
                    // The cross product is scaled by both edge lengths, so nearly collinear
                    // corners are skipped as reference choices.
                    if (Vector3.Magnitude(n) > Epsilon)
                    {
                        // With rotatable, the check starts at the reference corner; every corner
                        // is still visited.
                        if (!rotatable) break;
                        found = v;
                        break;
                    }
                }

                for (int v = 0; v < count; v++)
                {
                    Vector3 p0 = vertices[polygon[offset + (found + v) % count]];
                    Vector3 p1 = vertices[polygon[offset + (found + v + 1) % count]] - p0;
                    Vector3 p2 = vertices[polygon[offset + (found + v + 2) % count]] - p0;
                    // A corner whose turn points opposite the reference normal is reflex, so the
                    // polygon is not convex.
                    if (Vector3.Dot(n, Vector3.Cross(p1, p2)) < 0f) return false;
                }
                return true;
            }
            return true;
        }

        /// <summary>
        /// Builds a temporary copy of the first polygon with the second polygon's matchcount
        /// unshared vertices inserted at matchoff1, and tests that copy for convexity.
        /// </summary>
        static bool IsMergedPolyonConvex(List<Vector3> vertices, List<int> polygons, int offset, int count, int offset2, int count2, 
            int matchoff1, int matchoff2, int matchcount)
        {
            List<int> p = new List<int>();
            for(int i = 0; i < count; i++)
            {
                p.Add(polygons[offset + i]);
            }

            for (int i = 0; i < matchcount; i++)
            {
                int v = polygons[offset2 + (matchoff2+ i) % count2];
                p.Insert(matchoff1 + i, v);
            }
            return IsConvex(vertices, p, 0, count + matchcount, true);
        }

        /// <summary>
        /// Merges pairs of polygons that share a run of two or more vertices traversed in opposite
        /// directions, optionally only when the result is convex. Returns whether any merge
        /// happened. For example, (4: A,B,C,D) and (4: C,B,E,F) share B,C and become (6:
        /// A,B,E,F,C,D).
        /// </summary>
        static bool MergePolygon(List<Vector3> vertices, List<int> polygons, bool convexonly)
        {
            int matchoff1, matchoff2, matchcount;
            matchoff1 = matchoff2 = matchcount = 0;
            bool merged = false;

            for (int v1 = 0; v1 < polygons.Count;)
            {
                int count1 = polygons[v1];
                for (int v2 = v1 + 1 + count1; v2 < polygons.Count;)
                {
                    int count2 = polygons[v2];
                    if (FindEdge(polygons, v1 + 1, count1, v2 + 1, count2, out matchoff1, out matchoff2, out matchcount))
                    {
                        if (!convexonly || IsMergedPolyonConvex(vertices,
                            polygons, v1 + 1, count1, v2 + 1, count2, matchoff1, matchoff2, matchcount))
                        {
                            for (int i = 0; i < matchcount; i++)
                            {
                                int newVertex = polygons[v2 + 1 + (matchoff2 + i) % count2];
                                // Each insertion into the first polygon shifts the second polygon
                                // one slot right, so v2 follows it.
                                polygons.Insert(v1 + 1 + matchoff1 + i, newVertex);
                                count1++;
                                v2++;
                            }

                            // 重複部分を削除
                            int origin = polygons[v2 + 1 + (matchoff2 + matchcount) % count2];
                            // The shared vertices after the inserted block, up to the last one
                            // shared (origin), lie inside the merged outline and are removed; each
                            // removal shifts the second polygon back left.
                            while (polygons[v1 + 1 + (matchoff1 + matchcount) % count1] != origin)
                            {
                                polygons.RemoveAt(v1 + 1 + (matchoff1 + matchcount) % count1);
                                count1--;
                                v2--;
                                if (matchoff1 + matchcount > count1) matchcount--;
                            }
                            polygons[v1] = count1;
                            // The absorbed polygon is removed, and the scan restarts right after
                            // the grown polygon so it is tried against every remaining one.
                            polygons.RemoveRange(v2, 1 + count2);
                            v2 = v1 + 1 + count1;
                            merged = true;
                            continue;
                        }
                    }
                    v2 += 1 + count2;
                }

                v1 += 1 + count1;
            }
            return merged;
        }

        /// <summary>
        /// Rotates the vertex list left by one until IsConvex passes, giving up after count + 1
        /// rotations.
        /// </summary>
        static void RotateConvex(List<Vector3> vertices, List<int> polygon, int offset, int count)
        {
            int c = 0;
            do
            {
                int p = polygon[offset];
                for (int i = 0; i < count - 1; i++)
                {
                    polygon[offset + i] = polygon[offset + i + 1];
                }
                polygon[offset + count - 1] = p;
                if (IsConvex(vertices, polygon, offset, count)) break;
            } while (c++ < count);
        }

        /// <summary>
        /// Rebuilds the list, keeping convex polygons as they are and replacing each non-convex one
        /// with the convex pieces of its ear decomposition. If the decomposition fails, that
        /// polygon is dropped, because SplitPolygon then returns an empty array.
        /// </summary>
        static void DecomposePolygon(List<Vector3> vertices, List<int> polygons, Vector3 normal)
        {
            List<int> newPolygons = new List<int>();
            for (int v = 0; v < polygons.Count;)
            {
                int count = polygons[v];
                if (!IsConvex(vertices, polygons, v + 1, count))
                {
                    int[] splitted = SplitPolygon(vertices, polygons, v + 1, count, normal);
                    newPolygons.AddRange(splitted);
                }
                else
                    for (int i = 0; i < 1 + count; i++) newPolygons.Add(polygons[v + i]);
                v += 1 + count;
            }

            polygons.Clear();
            polygons.AddRange(newPolygons);
        }

        /// <summary>
        /// Projects the polygon into 2D on the given plane and decomposes it there, returning
        /// count-prefixed groups of vertex IDs.
        /// </summary>
        static int[] SplitPolygon(List<Vector3> vertices, List<int> polygon, int offset, int count, Vector3 normal)
        {
            Vector2[] points = new Vector2[count];
            Vector3 axisW, axisV;
            // The helper axis is swapped when the normal is mostly along y, so the cross product
            // cannot vanish; axisW and axisV then span the plane.
            axisW = Vector3.Cross(normal, Mathf.Abs(normal.y) > 0.5 ? Vector3.right : Vector3.up).normalized;
            axisV = Vector3.Cross(axisW, normal);

            for (int v = 0; v < count; v++)
            {
                // Coordinates are relative to the first vertex, so that vertex is the origin.
                Vector3 pos = vertices[polygon[offset + v]] - vertices[polygon[offset]];
                points[v] = (v == 0) ? Vector2.zero : new Vector2(Vector3.Dot(pos, axisW), Vector3.Dot(pos, axisV));
            }

            // The reversed vertex order is tried first, then the original order if no ear can be
            // found.
            bool ccw = true;
            int[] split = DecomposePolygon(points, ccw);
            if (split == null)
            {
                ccw = false;
                split = DecomposePolygon(points, ccw);
            }
            if (split == null) return new int[0];

            // set offset to id
            for (int v = 0; v < split.Length;)
            {
                int pcount = split[v];
                for (int k = 1; k <= pcount; k++)
                {
                    // The decomposition returns local positions 0..count−1, which are replaced
                    // here by the polygon's vertex IDs.
                    split[v + k] = polygon[offset + split[v + k]];
                }
                v += 1 + pcount;
            }

            return split;
        }

        /// <summary>
        /// Sign of the 2D cross product of A→B and A→Vec; exactly zero reports −1.
        /// </summary>
        private static float VectorSign(Vector2 Vec, Vector2 A, Vector2 B)
        {
            return (((B.x - A.x) * (Vec.y - A.y) - (B.y - A.y) * (Vec.x - A.x)) > 0f) ? 1 : -1;
        }

        /// <summary>
        /// Inside when all three edge tests agree, which accepts either winding of A,B,C.
        /// </summary>
        private static bool IsPointInTriangle(Vector2 TestPoint, Vector2 A, Vector2 B, Vector2 C)
        {
            float Sign1 = VectorSign(B, A, TestPoint);
            float Sign2 = VectorSign(C, B, TestPoint);
            float Sign3 = VectorSign(A, C, TestPoint);
            return (Sign1 == Sign2) && (Sign2 == Sign3);
        }

        private static bool IsPointOnLineSegment(Vector2 TestPoint, Vector2 A, Vector2 B)
        {
            Vector2 BA = B - A;
            Vector2 TA = TestPoint - A;
            float dotBA_BA = Vector2.Dot(BA, BA);
            // The cross product equals |BA| times the point's distance from the line, so this
            // tolerance is 1% of the segment length. For a segment of length 10, points within 0.1
            // of the line pass, as long as they are inside the segment's box.
            float LineSlop = 0.01f * dotBA_BA;

            float crossBAxTA = BA.x * TA.y - BA.y * TA.x;
            // Make sure point is along (not outside) the line segment 
            return (TestPoint.x >= Mathf.Min(A.x, B.x)) &&
                (TestPoint.x <= Mathf.Max(A.x, B.x)) &&
                (TestPoint.y >= Mathf.Min(A.y, B.y)) &&
                (TestPoint.y <= Mathf.Max(A.y, B.y)) &&
                (Mathf.Abs(crossBAxTA) < LineSlop);
        }

        /// <summary>
        /// True when the 2D cross of A→B and A→C is negative.
        /// </summary>
        private static bool IsCCW(Vector2[] points, IList<int> PolyVerts, int AIndex, int BIndex, int CIndex)
        {
            Vector2 vctBA = points[PolyVerts[BIndex]] - points[PolyVerts[AIndex]];
            Vector2 vctCA = points[PolyVerts[CIndex]] - points[PolyVerts[AIndex]];
            return (vctBA.x * vctCA.y - vctBA.y * vctCA.x) < 0f;
        }

        /// <summary>
        /// A,B,C is an ear when its turn is not the one IsCCW reports and no other vertex lies
        /// inside the triangle or on the diagonal C–A that would be cut off.
        /// </summary>
        private static bool IsEar(Vector2[] points, IList<int> PolyVerts, int AIndex, int BIndex, int CIndex)
        {
            // For Counter Clockwise, all polygons are Clockwise
            if (IsCCW(points, PolyVerts, AIndex, BIndex, CIndex)) return false;

            // With three vertices left, there is nothing else to test.
            if (PolyVerts.Count == 3) return true;

            // Make sure no other point is in the triangle formed by the above three points
            for (int Index = 0; Index < PolyVerts.Count; Index++)
            {
                int VertIndex = PolyVerts[Index];
                // Vertices are skipped by list position and also by ID, so repeated IDs at other
                // positions do not block the ear.
                if (Index != AIndex && Index != BIndex && Index != CIndex &&
                    VertIndex != PolyVerts[AIndex] && VertIndex != PolyVerts[BIndex] && VertIndex != PolyVerts[CIndex])
                {
                    //  Make sure the indice is not at A, B or C position
                    if (IsPointInTriangle(points[VertIndex], points[PolyVerts[AIndex]], points[PolyVerts[BIndex]], points[PolyVerts[CIndex]])
                        || IsPointOnLineSegment(points[VertIndex], points[PolyVerts[CIndex]], points[PolyVerts[AIndex]])) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Greedy convex decomposition: it repeatedly finds the longest run of consecutive vertices
        /// that forms a convex fan, emits it as one polygon and removes its interior vertices.
        /// Returns null if a pass finds no ear.
        /// </summary>
        private static int[] DecomposePolygon(Vector2[] points, bool ccw)
        {
            List<int> polyVerts = new List<int>();

            for (int Index = 0; Index < points.Length; Index++)
            {
                // With ccw, the working order is reversed: for 4 points it is 3,2,1,0.
                polyVerts.Add(ccw ? points.Length - 1 - Index : Index);
            }

            List<int> polygons = new List<int>();
            while (polyVerts.Count >= 3)
            {
                // Find an Ear of the polygon
                int bestEarIndex = -1;
                int bestEarCount = 0;

                int v2 = 0;
                while (v2 < polyVerts.Count)
                {
                    int v1 = v2;
                    // The run from v1 grows one vertex at a time while each new corner is an ear.
                    // Once the run is longer than one corner, the two closing corners back to v1
                    // must also be ears, so the whole fan stays convex.
                    for (; v2 - v1 + 3 <= polyVerts.Count; v2++)
                    {
                        int AIndex = v2 % polyVerts.Count;
                        int BIndex = (v2 + 1) % polyVerts.Count;
                        int CIndex = (v2 + 2) % polyVerts.Count;

                        // On failure the next run starts after the failing corner.
                        if (!IsEar(points, polyVerts, AIndex, BIndex, CIndex) ||
                            (v2 != v1 && (!IsEar(points, polyVerts, BIndex, CIndex, v1) || !IsEar(points, polyVerts, CIndex, v1, (v1 + 1) % polyVerts.Count))))
                        {
                            v2++;
                            break;
                        }
                        if (v2 - v1 + 3 > bestEarCount)
                        {
                            bestEarIndex = v1;
                            bestEarCount = v2 - v1 + 3;
                        }
                    }
                }

                // A pass that finds no ear means the polygon cannot be decomposed this way, so the
                // caller tries the other order.
                if (bestEarCount < 3) return null;

                polygons.Add(bestEarCount);
                // With ccw, the run is written back to front, restoring the original winding in
                // the output.
                for (int k = 0; k < bestEarCount; k++) polygons.Add((polyVerts[(bestEarIndex + (ccw ? bestEarCount - 1 - k : k)) % polyVerts.Count]));

                // Clip the Ear
                for (int v = 0; v < bestEarCount - 2; v++)
                {
                    // Removing the count − 2 vertices after the run's start leaves its two ends in
                    // the remaining polygon. When the next index wraps to 0, the start shifts down
                    // one, e.g. start 4 of 5 becomes 3 after index 0 is removed.
                    int earNextIndex = (bestEarIndex + 1) % polyVerts.Count;

                    if (earNextIndex < bestEarIndex) bestEarIndex--;
                    polyVerts.RemoveAt(earNextIndex);
                }
            }

            return polygons.ToArray();
        }

        /// <summary>
        /// Linear search in one polygon's IDs.
        /// </summary>
        static bool Contains(List<int> polygon, int offset, int count, int value)
        {
            for (int k = 0; k < count; k++)
            {
                if (polygon[offset + k] == value) return true;
            }
            return false;
        }

        // return the edge was unique
        static bool FindEdge(List<int> polygons, int offset, int count, int offset2, int count2, out int matchoff1, out int matchoff2, out int matchcount)
        {
            // Finds the longest run where the first polygon read forward equals the second read
            // backward, and requires at least two shared vertices to report an edge. The match
            // counter starts at 1, so a single shared vertex does not count.
            matchoff1 = matchoff2 = matchcount = 0;
            int maxcount = 1;
            for (int v1 = 0; v1 < count; v1++)
            {
                int c1 = polygons[offset + v1];
                for (int v2 = 0; v2 < count2; v2++)
                {
                    int c2 = polygons[offset2 + v2];
                    if (c1 == c2)
                    {
                        int matchs = 1;
                        for (; matchs < count && matchs < count2; matchs++)
                        {
                            // Matching stops at the smaller polygon's size, so a run cannot wrap
                            // past its own start.
                            if (polygons[offset + (v1 + matchs) % count] != polygons[offset2 + (v2 + count2 - matchs) % count2]) break;
                        }

                        if (matchs > maxcount)
                        {
                            // 共通部を含まないもの
                            bool contain = false;
                            // The second polygon's unshared vertices must not appear in the first;
                            // otherwise the merged outline would touch itself.
                            for (int i = 1; i <= count2 - matchs && !contain; i++)
                            {
                                if (Contains(polygons, offset, count, polygons[offset2 + (v2 + i) % count2])) contain = true;
                            }
                            if (contain == false)
                            {
                                // The match outputs are where to insert in the first polygon
                                // (after the shared start), where the unshared vertices begin in
                                // the second, and how many of them there are.
                                matchoff1 = (v1 + 1) % count;
                                matchoff2 = (v2 + 1) % count2;
                                matchcount = count2 - matchs;
                                maxcount = matchs;
                            }
                        }
                    }
                }
            }

            if (maxcount <= 1) return false;
            else return true;
        }

        /// <summary>
        /// One queue of scratch lists shared by every BSPTree instance and every static helper in
        /// this class.
        /// </summary>
        static Queue<List<int>> _temp = new Queue<List<int>>();
        static List<int> AllocTempList()
        {
            // A pooled list is returned as ReleaseList left it, which is empty.
            if (_temp.Count > 0) return _temp.Dequeue();
            return new List<int>();
        }

        static void ReleaseList(List<int> list)
        {
            // Clearing here means a released list must not be read again by whoever released it,
            // since the pool may already have handed it out elsewhere.
            list.Clear();
            _temp.Enqueue(list);
        }
    }
}
