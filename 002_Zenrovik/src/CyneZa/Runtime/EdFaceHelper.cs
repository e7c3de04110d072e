/*
 * Wraps a mesh reference and a face ID into a value handle that reads, edits and queries one face
 * of an EdMesh. It stores no face data itself: every property and method reaches the face through
 * the mesh's FacePool, LoopPool, VertexPool, EdgePool, UVPool and MeshCache, keyed by faceID.
 * Geometry queries walk the face's loops, and sometimes its hole loops, with the Face*Iter
 * enumerators and then use MathUtility for edge, triangle and ray tests. Edits such as Flip mark
 * MeshCache hints so that planes and triangles are rebuilt later. InvalidateCache and
 * UpdateLoopPosNormalUV mark the cache directly.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    // Face
    public struct EdFaceHelper
    {
        /// <summary>
        /// The mesh whose pools hold this face's data; all members dereference it.
        /// </summary>
        public EdMesh edMesh;
        /// <summary>
        /// Index of the face in edMesh's pools; it is not checked against IsAlive before use.
        /// </summary>
        public int faceID;

        public EdMesh GetEdMesh()
        {
            return edMesh;
        }

        public int GetID()
        {
            return faceID;
        }

        /// <summary>
        /// Binds the handle to a face; nothing is read or validated here.
        /// </summary>
        public EdFaceHelper(EdMesh inEdMesh, int inFaceID)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
        }
        /// <summary>
        /// Rebinds an existing handle so it can be reused for another face, or another mesh,
        /// without constructing a new one.
        /// </summary>
        public void SetHelper(EdMesh inEdMesh, int inFaceID)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
        }

        public bool IsAlive
        {
            get { return GetEdMesh().FacePool.IsAlive(GetID()); }
        }

        /// <summary>
        /// 메쉬 에디터에서 UV 작업이 완료된 페이스.
        /// </summary>
        [System.Obsolete("멀티UV 이전 코드. GetUnwrappedChannel() 로 변경합니다.")]
        public bool IsUnwrapped
        {
            get
            {
                // This reads the single unwrap flag from before multi-UV; UnwrappedChannel and
                // GetUnwrappedChannel use the per-channel data instead.
                return GetEdMesh().FacePool.GetUnwrapFlag(GetID());
            }
            set
            {
                GetEdMesh().FacePool.SetUnwrapFlag(GetID(), value);
            }
        }


        // Multi UV Channel 추가된 코드
        public byte UnwrappedChannel
        {
            get
            {
                return GetEdMesh().FacePool.GetUnwrapChannel(GetID());
            }
            set
            {
                GetEdMesh().FacePool.SetUnwrapChannel(GetID(), value);
            }
        }

        [System.Obsolete("멀티UV 이전 코드")]
        public int UVIslandID
        {
            get
            {
                // Always asks for UV channel 0, matching GetUVIslandID(0).
                return GetEdMesh().MeshCache.GetFaceUVIslandID(GetID(), 0);
            }
        }

        public bool GetUnwrappedChannel(int uvChannel)
        {
            // Per-channel unwrap test; GatherHalfFaceElements uses channel 0 of this to decide
            // whether to collect UV IDs at all.
            return GetEdMesh().FacePool.GetUnwrappedChannel(GetID(), uvChannel);
        }

        public void SetUnwrappedChannel(int uvChannel, bool isUnwrapped)
        {
            GetEdMesh().FacePool.SetUnwrapChannel(GetID(), isUnwrapped, uvChannel);
        }

        public int GetUVIslandID(int uvChannel)
        {
            return GetEdMesh().MeshCache.GetFaceUVIslandID(GetID(), uvChannel);
        }

        /// <summary>
        /// Returns the pool entry for the face, as opposed to this helper, which is only a handle.
        /// </summary>
        public EdFace GetFace()
        {
            return GetEdMesh().FacePool.Get(GetID());
        }

        public int EntryLoopID
        {
            get
            {
                return GetEdMesh().FacePool.GetEntryLoopID(GetID());
            }
            set
            {
                GetEdMesh().FacePool.SetEntryLoopID(GetID(), value);
            }
        }

        public int EntryHoleID
        {
            get
            {
                return GetEdMesh().FacePool.GetEntryHoleID(GetID());
            }
            set
            {
                GetEdMesh().FacePool.SetEntryHoleID(GetID(), value);
            }
        }

        public int LastHoleID
        {
            get
            {
                // Stays -1 when the face has no holes; otherwise it ends as the last hole the
                // iterator yields, because every hole overwrites it in turn.
                int lastHoleID = -1;
                using (var iter1 = new FaceHoleInFaceIter(GetEdMesh(), GetID()).GetEnumerator())
                    while (iter1.MoveNext())
                        lastHoleID = iter1.Current;
                return lastHoleID;
            }
        }

        /// <summary>
        /// Bounds, plane and vertex count come from MeshCache, so they are only as current as the
        /// cache; UpdatePlane and InvalidateCache refresh or mark that cache.
        /// </summary>
        public AABB BoundBox { get { return GetEdMesh().MeshCache.GetBoundBox(GetEdMesh(), GetID()); } }

        public PlaneEx Plane { get { return GetEdMesh().MeshCache.GetPlane(GetID(), false); } }

        public int VertexNum { get { return GetEdMesh().MeshCache.GetVertexNum(GetEdMesh(), GetID()); } }

        public int MatID
        {
            get { return GetEdMesh().FacePool.GetMatID(GetID()); }
            set { GetEdMesh().FacePool.SetMatID(GetID(), value); }
        }

        public int SmoothingGroup
        {
            get { return GetEdMesh().FacePool.GetSmoothingMask(GetID()); }
            set { GetEdMesh().FacePool.SetSmoothingGroup(GetID(), value); }
        }

        public Vector3 AveragePos()
        {
            int vn = 0;
            Vector3 avgPos = Vector3.zero;
            // Sums the position of each vertex on the outer boundary; hole vertices are not
            // included.
            using (var iter1 = new FaceVertexIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int vertexID = iter1.Current;
                    avgPos += GetEdMesh().VertexPool.GetPos(vertexID);
                    ++vn;
                }
            // Guards the division when the iterator yields nothing. Example: (0,0,0), (2,0,0),
            // (2,2,0) and (0,2,0) sum to (4,4,0), and dividing by 4 gives (1,1,0).
            if (vn <= 0)
                return Vector3.zero;
            else
                return avgPos / vn;
        }

        public Vector2 AverageUV()
        {
            int vn = 0;
            Vector2 avgUV = Vector2.zero;
            // Averages UV channel 0 only, one UV ID per loop, with the same empty-face guard as
            // AveragePos.
            using (var iter1 = new FaceUVIter(GetEdMesh(), GetID(), 0, false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int uvID = iter1.Current;
                    avgUV += GetEdMesh().UVPool.GetUV(uvID);
                    ++vn;
                }
            if (vn <= 0)
                return Vector2.zero;
            else
                return avgUV / vn;
        }

        public void UpdatePlane()
        {
            GetEdMesh().MeshCache.UpdatePlane(GetID());
        }

        /// <summary>
        /// Copies the material ID, the pre-multi-UV unwrap flag and the smoothing group from
        /// parentFace. It then copies the face colour and the UV parameters, but only where the
        /// parent has an entry in those extra pools.
        /// </summary>
        public void InheritFace(EdFaceHelper parentFace)
        {
            MatID = parentFace.MatID;
            IsUnwrapped = parentFace.IsUnwrapped;
            SmoothingGroup = parentFace.SmoothingGroup;
            // The parent's pool is fetched with false and null-checked; the target's pool is
            // fetched with true and used directly. The parent may belong to a different EdMesh
            // than this face.
            EdFaceColorPool edFaceColorPool = parentFace.GetEdMesh().GetExtraPool<EdFaceColorPool>(false);
            if (edFaceColorPool != null)
            {
                int colorID = edFaceColorPool.GetExtraID(parentFace.GetID());
                // A GetExtraID of -1 means the parent face has no colour entry, so nothing is
                // inserted.
                if (colorID != -1)
                {
                    EdFaceColor edFaceColor = edFaceColorPool.Get(colorID);
                    EdFaceColorPool edFaceColorPoolInsert = GetEdMesh().GetExtraPool<EdFaceColorPool>(true);
                    // Each inherited value gets a fresh ID in the target pool, which is then tied
                    // to this face's ID.
                    int insertID = edFaceColorPoolInsert.IssueID();
                    edFaceColorPoolInsert.SetFaceID(insertID, GetID());
                    edFaceColorPoolInsert.SetColor(insertID, edFaceColor.color32);
                }
            }
            EdFaceUVParamPool edFaceUVParamPool = parentFace.GetEdMesh().GetExtraPool<EdFaceUVParamPool>(false);
            if (edFaceUVParamPool != null)
            {
                int uvParamID = edFaceUVParamPool.GetExtraID(parentFace.GetID());
                if (uvParamID != -1)
                {
                    EdFaceUVParam edFaceUVParam = edFaceUVParamPool.Get(uvParamID);
                    EdFaceUVParamPool edFaceUVParamPoolInsert = GetEdMesh().GetExtraPool<EdFaceUVParamPool>(true);
                    int insertID = edFaceUVParamPoolInsert.IssueID();
                    edFaceUVParamPoolInsert.SetFaceID(insertID, GetID());
                    edFaceUVParamPoolInsert.Set(insertID, edFaceUVParam);
                }
            }
        }

        /// <summary>
        /// Reverses the winding in three passes. Example: loops A→B→C with vertices a,b,c. Pass two
        /// gives A=c, B=a, C=b, and pass three relinks A→C→B, so the face reads c,b,a. Pass two
        /// must read LoopPrevID before pass three swaps the links.
        /// </summary>
        public void Flip()
        {
            // Snapshots each loop's vertex and UV before any are overwritten. Without it, pass two
            // would read values already moved earlier in the same pass. Dictionary.Add throws if a
            // loop ID is yielded twice.
            var vertexID = new Dictionary<int, int>();
            var uvIDs = new Dictionary<int, int>();
            using (var iter1 = new FaceLoopIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    vertexID.Add(loopID, loopHelper.VertexID);
                    uvIDs.Add(loopID, loopHelper.UVID);
                }

            using (var iter1 = new FaceLoopIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    // Each loop takes the vertex and UV that its previous loop had, read from the
                    // snapshot and not from the pools.
                    loopHelper.VertexID = vertexID[loopHelper.LoopPrevID];
                    loopHelper.UVID = uvIDs[loopHelper.LoopPrevID];
                }

            using (var iter1 = new FaceLoopIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    int loopPrevID = loopHelper.LoopPrevID;
                    // Swapping prev and next reverses the cyclic order of the loops.
                    loopHelper.LoopPrevID = loopHelper.LoopNextID;
                    loopHelper.LoopNextID = loopPrevID;
                }
            // The face normal and the triangulation depend on the winding, so both are marked for
            // recomputation.
            GetEdMesh().MeshCache.MarkHintFace(GetID(), EdFaceHint.Plane | EdFaceHint.Triangles);
        }
        /// <summary>
        /// Returns false, with -1 and Vector3.zero as outputs, when no edge of the outer boundary
        /// or of any hole gives a candidate point. Each loop contributes the edge it points to.
        /// </summary>
        public bool FindClosestEdge(Vector3 pos, out int outClosestEdgeID, out Vector3 outPosOnEdge)
        {
            outClosestEdgeID = -1;
            outPosOnEdge = Vector3.zero;

            List<int> loopIDs = new List<int>();
            using (var iter1 = new FaceLoopIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    loopIDs.Add(loopID);
                }

            using (var iter1 = new FaceHoleInFaceIter(GetEdMesh(), GetID()).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int faceHoleID = iter1.Current;
                    using (var iter2 = new FaceHoleLoopIter(GetEdMesh(), faceHoleID).GetEnumerator())
                        while (iter2.MoveNext())
                        {
                            int loopID = iter2.Current;
                            loopIDs.Add(loopID);
                        }
                }
            // Sentinel distance; the result is true only if some candidate beat it.
            float closestDistance = 3E+10f;

            foreach (int loopID in loopIDs)
            {
                EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), loopID);
                EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), loop.EdgeID);
                Vector3 v0 = edge.V0Pos;
                Vector3 v1 = edge.V1Pos;
                Vector3 posOnEdge;
                bool isBorder;
                // Edges for which FindClosestPosOnEdge returns false are skipped entirely, not
                // measured to an endpoint here.
                if (MathUtility.FindClosestPosOnEdge(pos, v0, v1, out posOnEdge, out isBorder))
                {
                    float distance = Vector3.Distance(posOnEdge, pos);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        outClosestEdgeID = edge.GetID();
                        outPosOnEdge = posOnEdge;
                    }
                }
            }
            return closestDistance < 3E+10f;
        }


        /// <summary>
        /// Treats edges as consecutive point pairs, so it needs an even count of points. Example: 6
        /// points give 3 segments, and a best match at i=4 reports index 2. It returns 3E+10 and
        /// index -1 when no segment qualifies.
        /// </summary>
        public static float GetClosestEdgeDistance(Vector3 pos, List<Vector3> edges, out int outClosestIndex, out Vector3 outPosOnEdge)
        {
            float closestDistance = 3E+10f;
            outClosestIndex = -1;
            outPosOnEdge = Vector3.zero;
            for (int i = 0; i < edges.Count; i += 2)
            {
                Vector3 v0 = edges[i];
                Vector3 v1 = edges[i + 1];
                Vector3 posOnEdge;
                bool isBorder;
                if (MathUtility.FindClosestPosOnEdge(pos, v0, v1, out posOnEdge, out isBorder))
                {
                    float distance = Vector3.Distance(posOnEdge, pos);
                    if (distance < closestDistance)
                    {
                        closestDistance = distance;
                        outPosOnEdge = posOnEdge;
                        outClosestIndex = i / 2;
                    }
                }
            }
            return closestDistance;
        }


        /// <summary>
        /// Collects loops in the same order as FindClosestEdge. It then builds a point-pair list
        /// parallel to loopIDs, so the index returned by the static overload maps straight back to
        /// loopIDs[index].
        /// </summary>
        public float GetClosestEdgeDistance(Vector3 pos, out int outClosestEdgeID, out Vector3 outPosOnEdge)
        {
            outClosestEdgeID = -1;
            outPosOnEdge = Vector3.zero;

            List<int> loopIDs = new List<int>();
            using (var iter1 = new FaceLoopIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    loopIDs.Add(loopID);
                }

            using (var iter1 = new FaceHoleInFaceIter(GetEdMesh(), GetID()).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int faceHoleID = iter1.Current;
                    using (var iter2 = new FaceHoleLoopIter(GetEdMesh(), faceHoleID).GetEnumerator())
                        while (iter2.MoveNext())
                        {
                            int loopID = iter2.Current;
                            loopIDs.Add(loopID);
                        }
                }
            List<Vector3> edges = new List<Vector3>();
            foreach (int loopID in loopIDs)
            {
                EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), GetEdMesh().LoopPool.GetEdgeID(loopID));
                edges.Add(edge.V0Pos);
                edges.Add(edge.V1Pos);
            }
            int index;
            float closestDistance = GetClosestEdgeDistance(pos, edges, out index, out outPosOnEdge);
            if (index != -1)
            {
                outClosestEdgeID = GetEdMesh().LoopPool.GetEdgeID(loopIDs[index]);
                return closestDistance;
            }
            else
            {
                // The distance returned here is the 3E+10 sentinel from the static overload.
                outClosestEdgeID = -1;
                return closestDistance;
            }
        }

        public bool IsPosInside(Vector3 pos)
        {
            // Works in the face plane's 2D coordinates. It returns false as soon as any outer
            // edge's Line2D.CalcDistance for the projected point exceeds 1e-05, and true when none
            // does, including a face with no edges.
            Vector2 pos2d = Plane.ToPlaneCoord(pos);
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    int vertex0ID = GetEdMesh().EdgePool.GetV0ID(edgeID);
                    int vertex1ID = GetEdMesh().EdgePool.GetV1ID(edgeID);
                    Line2D line2D = new Line2D(Plane.ToPlaneCoord(GetEdMesh().VertexPool.GetPos(vertex0ID)), Plane.ToPlaneCoord(GetEdMesh().VertexPool.GetPos(vertex1ID)));
                    float distance = line2D.CalcDistance(pos2d);
                    if (distance > 1e-05f)
                        return false;
                }

            return true;
        }

        /// <summary>
        /// Matches only in the edge's stored direction: V0 must match edgeP0 and V1 must match
        /// edgeP1, compared with Comparer.IsEquivalent.
        /// </summary>
        public bool ContainsEdge(Vector3 edgeP0, Vector3 edgeP1)
        {
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    int vertex0ID = GetEdMesh().EdgePool.GetV0ID(edgeID);
                    int vertex1ID = GetEdMesh().EdgePool.GetV1ID(edgeID);
                    if (Comparer.IsEquivalent(GetEdMesh().VertexPool.GetPos(vertex0ID), edgeP0) && Comparer.IsEquivalent(GetEdMesh().VertexPool.GetPos(vertex1ID), edgeP1))
                        return true;
                }
            return false;
        }

        /// <summary>
        /// Unlike the position overload, this matches the vertex pair in either orientation.
        /// </summary>
        public bool ContainsEdge(int vertex0ID, int vertex1ID)
        {
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    int v0ID = GetEdMesh().EdgePool.GetV0ID(edgeID);
                    int v1ID = GetEdMesh().EdgePool.GetV1ID(edgeID);
                    if ((v0ID == vertex0ID && v1ID == vertex1ID) || (v1ID == vertex0ID && v0ID == vertex1ID))
                        return true;
                }
            return false;
        }

        /// <summary>
        /// Tests the cached triangles in order and returns at the first one MathUtility.Rayhit
        /// reports as hit. outT comes from that triangle, which is not necessarily the nearest of
        /// the face's triangles.
        /// </summary>
        public bool Rayhit(Ray localRay, out float outT)
        {
            int triCount = GetEdMesh().MeshCache.GetTriangleCount(GetEdMesh(), GetID());
            outT = 0;
            var veridx = new int[3];
            for (int ii = 0; ii < triCount; ii++)
            {
                // veridx receives loop IDs, which are then turned into vertex positions through
                // LoopPool.GetVertexID.
                GetEdMesh().MeshCache.GetTriangeIndexRange(faceID, ii, ref veridx);

                if (MathUtility.Rayhit(localRay, GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[0])),
                                                 GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[1])),
                                                 GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[2])), out outT))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Rayhit that also gives the hit position on the ray and the face's normal.
        /// </summary>
        public bool Rayhit(Ray localRay, out Vector3 outHitPos, out Vector3 outHitNormal, out float outT)
        {
            // The position and normal are filled whether or not a triangle was hit. The normal is
            // the face plane's, not that of the triangle that was hit.
            bool hit = Rayhit(localRay, out outT);
            outHitPos = localRay.origin + localRay.direction * outT;
            outHitNormal = Plane.Normal;
            return hit;
        }

        /// <summary>
        /// Projects onto each cached triangle and keeps the nearest by squared distance. With no
        /// triangles it returns pos unchanged.
        /// </summary>
        public Vector3 ClosestPointOnFace(Vector3 pos)
        {
            int triCount = GetEdMesh().MeshCache.GetTriangleCount(GetEdMesh(), GetID());
            Vector3 closetPos = pos;
            float closetDistance = float.MaxValue;
            var veridx = new int[3];
            for (int ii = 0; ii < triCount; ii++)
            {
                GetEdMesh().MeshCache.GetTriangeIndexRange(faceID, ii, ref veridx);
                var closePos = MathUtility.FindClosestPosOnTriangle(pos, GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[0])),
                                                 GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[1])),
                                                 GetEdMesh().VertexPool.GetPos(GetEdMesh().LoopPool.GetVertexID(veridx[2])));
                var dist = (closePos - pos).sqrMagnitude;
                if (closetDistance > dist)
                {
                    closetPos = closePos;
                    closetDistance = dist;
                }
            }
            return closetPos;
        }

        /// <summary>
        /// Unions the faces around every vertex of the outer boundary, so faces that touch only at
        /// a corner are included; the face itself is removed at the end.
        /// </summary>
        public void GatherAllVerticesAdjacentFaceIDs(out HashSet<int> outFaceIDs)
        {
            outFaceIDs = new HashSet<int>();
            using (var iter1 = new FaceVertexIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int vertexID = iter1.Current;
                    EdVertexHelper vert = new EdVertexHelper(GetEdMesh(), vertexID);
                    HashSet<int> adjacentFaceIDs;
                    vert.FindAllFaceIDs(out adjacentFaceIDs);
                    outFaceIDs.UnionWith(adjacentFaceIDs);
                }
            outFaceIDs.Remove(GetID());
        }

        /// <summary>
        /// Like the vertex version, but only faces that share an edge are collected. The output
        /// starts from a new, empty set.
        /// </summary>
        public void GatherAllEdgesAdjacentFaceIDs(out HashSet<int> outFaceIDs)
        {
            outFaceIDs = new HashSet<int>();
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), edgeID);
                    edge.JoinAllFaceIDs(ref outFaceIDs);
                }

            outFaceIDs.Remove(GetID());
        }

        /// <summary>
        /// Adds to whatever the caller's set already holds, so results can build up across several
        /// faces. Removing this face is optional.
        /// </summary>
        public void JoinAllEdgesAdjacentFaceIDs(ref HashSet<int> outFaceIDs , bool excludeThis)
        {
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), GetID(), false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), edgeID);
                    edge.JoinAllFaceIDs(ref outFaceIDs);
                }
            if(excludeThis)
                outFaceIDs.Remove(GetID());
        }

        /// <summary>
        /// Walks the face from vertex0ID to vertex1ID. If either vertex is not on the outer
        /// boundary, it returns empty lists, and outUVIDs stays null whenever UV channel 0 is not
        /// unwrapped.
        /// </summary>
        public void GatherHalfFaceElements(int vertex0ID, int vertex1ID, out List<int> outVertexIDs, out List<int> outEdgeIDs, out List<int> outUVIDs)
        {
            bool isUnwrapped = GetUnwrappedChannel(0);
            outVertexIDs = new List<int>();
            outEdgeIDs = new List<int>();
            outUVIDs = isUnwrapped ? new List<int>() : null;
            int indexFor = -1;
            int[] faceVertexIDList = GetVertexList();
            if (faceVertexIDList.Contains(vertex0ID) == false || faceVertexIDList.Contains(vertex1ID) == false)
                return;
            using (var iter1 = new LoopIterFromVertex0ToVertex1OneAhead(GetEdMesh(), GetID(), vertex0ID, vertex1ID).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    outVertexIDs.Add(GetEdMesh().LoopPool.GetVertexID(loopID));
                    // The first entry is -1 because indexFor is still -1 on the first step. Every
                    // later entry is the edge of the loop being visited.
                    outEdgeIDs.Add(indexFor != -1 ? GetEdMesh().LoopPool.GetEdgeID(loopID) : -1);
                    if (isUnwrapped)
                        outUVIDs.Add(GetEdMesh().LoopPool.GetMultiUVChannelUVID(loopID, 0));
                    indexFor = loopID;
                }

            // vertex1ID is appended explicitly; its UV is then looked up by scanning the face's
            // loops for the first loop on that vertex.
            outVertexIDs.Add(vertex1ID);


            if (isUnwrapped)
            {
                using (var iter1 = new FaceLoopIter(edMesh, faceID, false).GetEnumerator())
                    while (iter1.MoveNext())
                    {
                        int loopID = iter1.Current;
                        if (edMesh.LoopPool.GetVertexID(loopID) == vertex1ID)
                        {
                            outUVIDs.Add(GetEdMesh().LoopPool.GetMultiUVChannelUVID(loopID, 0));
                            break;
                        }
                    }
            }

            // The closing edge is the edge of the loop after the last visited loop. This leaves
            // outEdgeIDs with one more entry than the number of loops walked.
            outEdgeIDs.Add(GetEdMesh().LoopPool.GetEdgeID(GetEdMesh().LoopPool.GetLoopNextID(indexFor)));
        }

        /// <summary>
        /// One UV ID per outer loop for the given channel, in loop order.
        /// </summary>
        public int[] GetUVList(int uvChannel)
        {
            List<int> list = new List<int>();
            using (var eLoop = new FaceLoopIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (eLoop.MoveNext())
                {
                    int loopID = eLoop.Current;
                    EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), loopID);
                    list.Add(loop.GetUVID(uvChannel));
                }

            return list.ToArray();
        }
        public int[] GetLoopList()
        {
            List<int> list = new List<int>();
            using (var eLoop = new FaceLoopIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (eLoop.MoveNext())
                {
                    int loopID = eLoop.Current;
                    list.Add(loopID);
                }

            return list.ToArray();
        }
        /// <summary>
        /// Unlike GetLoopList, this also includes the loops of holes.
        /// </summary>
        public int[] GetAllLoopList()
        {
            List<int> list = new List<int>();
            using (var eLoop = new FaceAndHoleLoopIter(GetEdMesh(), faceID).GetEnumerator())
                while (eLoop.MoveNext())
                {
                    int loopID = eLoop.Current;
                    list.Add(loopID);
                }
            return list.ToArray();
        }

        public int[] GetVertexList()
        {
            List<int> list = new List<int>();
            using (var eLoop = new FaceVertexIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (eLoop.MoveNext())
                {
                    int vertexID = eLoop.Current;
                    list.Add(vertexID);
                }

            return list.ToArray();
        }
        /// <summary>
        /// Both CollectAllEdgeIDs overloads append to the caller's collection without clearing it;
        /// the HashSet version drops duplicates.
        /// </summary>
        public void CollectAllEdgeIDs(ref List<int> faceEdgeIDs)
        {
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    faceEdgeIDs.Add(edgeID);
                }
        }

        public void CollectAllEdgeIDs(ref HashSet<int> faceEdgeIDs)
        {
            using (var iter1 = new FaceEdgeIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int edgeID = iter1.Current;
                    faceEdgeIDs.Add(edgeID);
                }
        }

        public void CollectAllLoopIDs(ref List<int> faceLoops)
        {
            using (var iter1 = new FaceLoopIter(GetEdMesh(), faceID, false).GetEnumerator())
                while (iter1.MoveNext())
                {
                    int loopID = iter1.Current;
                    faceLoops.Add(loopID);
                }
        }

        /// <summary>
        /// Searches only the outer boundary loops and returns -1 when no loop there uses edgeID.
        /// </summary>
        public int FindLoopByEdgeID(int edgeID)
        {
            using (var iter = new FaceLoopIter(edMesh, GetID(), false).GetEnumerator())
                while (iter.MoveNext())
                {
                    int loopID = iter.Current;
                    EdLoopHelper loop = new EdLoopHelper(edMesh, loopID);
                    if (loop.EdgeID == edgeID)
                        return loopID;
                }

            return -1;
        }

        /// <summary>
        /// Fan triangulation from the first vertex, summing cross products, then half the length of
        /// the sum. Example: unit square (0,0,0),(1,0,0),(1,1,0),(0,1,0). The crosses are (0,0,1)
        /// twice, the sum is (0,0,2), and the area is 1.
        /// </summary>
        public float CalculateArea()
        {
            var vertexPosList = new List<Vector3>();
            using (var iter = new FaceVertexIter(edMesh, GetID(), false).GetEnumerator())
                while (iter.MoveNext())
                    vertexPosList.Add(edMesh.VertexPool.GetPos(iter.Current));

            int area_i = vertexPosList.Count - 2;
            // Fewer than three vertices cannot enclose an area, so the face is logged and treated
            // as zero.
            if (vertexPosList.Count <= 2)
            {
                Debug.LogWarning(string.Format("face {0} has {1} vertices", GetID(), vertexPosList.Count));
                return 0;
            }
            Vector3 areaSum = Vector3.zero;
            for (int i = 0; i < area_i; i++)
            {
                areaSum += Vector3.Cross(vertexPosList[i + 1] - vertexPosList[0], vertexPosList[i + 2] - vertexPosList[0]);
            }
            return areaSum.magnitude * 0.5f;
        }

        /// <summary>
        /// Steps forward VertexNum/2 loops from the loop that owns edgeID and returns that loop's
        /// edge. Example: on a quad the half-length is 2, so two steps reach the opposite edge. On
        /// a triangle it is 1, which gives the next edge.
        /// </summary>
        public int FindOppositeEdge(int edgeID)
        {
            // Counts steps so the walk stops after VertexNum/2 steps, or earlier if it wraps back
            // to the starting loop.
            int loopHandle = 0;//to prevent an infinite loop
            int edgeHalfLength = VertexNum / 2;
            int startLoopID = FindLoopByEdgeID(edgeID), loopIdx = startLoopID;
            while (true)
            {
                if (loopHandle++ >= edgeHalfLength)
                    break;

                int loopIdxNext = edMesh.LoopPool.GetLoopNextID(loopIdx);

                loopIdx = loopIdxNext;

                if (loopIdxNext == startLoopID)
                    break;
            }
            return edMesh.LoopPool.GetEdgeID(loopIdx);
        }

        /// <summary>
        /// Marks every face hint at once, so all cached face data is recomputed on next use.
        /// </summary>
        public void InvalidateCache()
        {
            edMesh.MeshCache.MarkHintFace(GetID(), EdFaceHint.All);
        }
        /// <summary>
        /// Marks vertex, loop and edge data around this face for update, not the face hints that
        /// InvalidateCache uses.
        /// </summary>
        public void UpdateLoopPosNormalUV()
        {
            edMesh.MeshCache.MarkUpdateByFace(GetID(), EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
        }

        public override string ToString()
        {
            var face = GetEdMesh().GetFace(GetID());
            return face.ToString();
        }
    }
}
