/*
 * Wraps an EdMesh and one edge ID in a small value-type view. Its properties read and write that
 * edge's fields in the mesh's EdgePool, VertexPool and LoopPool, so the struct holds no edge data
 * of its own and any copy sees the same values. Each endpoint keeps the edge in a circular disk
 * ring of the edges around that vertex, which BuildDiskCycle and DeleteDiskEdge maintain. LoopID
 * enters the radial cycle of loops that use the edge, and RadialLoopIter and RadialFaceIter walk
 * that cycle for the face queries. BuildDiskCycle reads V0ID and V1ID, so both must be set before
 * it runs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdEdgeHelper
    {
        readonly EdMesh edMesh;
        readonly int edgeID;

        public EdMesh GetEdMesh() => edMesh;
        public int GetID() => edgeID;

        public EdEdgeHelper(EdMesh inEdMesh, int inEdgeID)
        {
			edMesh = inEdMesh;
            edgeID = inEdgeID;
        }

        public bool IsAlive => GetEdMesh().EdgePool.IsAlive(GetID());

        public EdEdge GetEdge() => GetEdMesh().GetEdge(GetID());

        public int V0ID { get => GetEdMesh().EdgePool.GetV0ID(GetID()); set => GetEdMesh().EdgePool.SetV0ID(GetID(), value); }

        public int V1ID { get => GetEdMesh().EdgePool.GetV1ID(GetID()); set => GetEdMesh().EdgePool.SetV1ID(GetID(), value); }

        public Vector3 V0Pos => GetEdMesh().VertexPool.GetPos(V0ID);

        public Vector3 V1Pos => GetEdMesh().VertexPool.GetPos(V1ID);

        public int LoopID
        {
            get
            {
                // An out-of-range edge ID is logged and yields 0 instead of throwing, while -1 is
                // the value the rest of this struct reads as "no loop".
                try
                {
                    return GetEdMesh().EdgePool.GetLoopID(GetID());
                }
                catch (IndexOutOfRangeException e)
                {
                    Debug.Log($"Index Out Of Range {GetID()} {e.Message}");
                    return 0;
                }
            }
            set => GetEdMesh().EdgePool.SetLoopID(GetID(), value);
        }

        /// <summary>
        /// The four DL properties are the disk-ring links: the V0 pair chains the edges around V0
        /// and the V1 pair those around V1, and a one-edge ring links to itself.
        /// </summary>
        public int V0DLNextEdgeID { get => GetEdMesh().EdgePool.GetV0DLNextEdgeID(GetID()); set => GetEdMesh().EdgePool.SetV0DLNextEdgeID(GetID(), value); }

        public int V1DLNextEdgeID { get => GetEdMesh().EdgePool.GetV1DLNextEdgeID(GetID()); set => GetEdMesh().EdgePool.SetV1DLNextEdgeID(GetID(), value); }

        public int V0DLPrevEdgeID { get => GetEdMesh().EdgePool.GetV0DLPrevEdgeID(GetID()); set => GetEdMesh().EdgePool.SetV0DLPrevEdgeID(GetID(), value); }

        public int V1DLPrevEdgeID { get => GetEdMesh().EdgePool.GetV1DLPrevEdgeID(GetID()); set => GetEdMesh().EdgePool.SetV1DLPrevEdgeID(GetID(), value); }

        /// <summary>
        /// True when this edge is its own disk successor at either end, which AppendDiskEdge sets
        /// up when it is the first edge at a vertex, so no other edge is linked there.
        /// </summary>
        public bool IsEndEdge() => V0DLNextEdgeID == GetID() || V1DLNextEdgeID == GetID();

        /// <summary>
        /// One loop on the edge means its radial next points back to itself; an edge with no loop
        /// (-1) is not reported as a border.
        /// </summary>
        public bool IsBorder() => LoopID != -1 && LoopID == GetEdMesh().LoopPool.GetRadialNextID(LoopID);

        public bool IsSingle() => LoopID == -1;

        /// <summary>
        /// Checks that the radial cycle has exactly two loops: the second loop differs from the
        /// first and its radial next returns to the first. One loop (A→A) or three (A→B→C→A) give
        /// false, and an edge with no loops gives true.
        /// </summary>
        public bool IsManifold()
        {
            if (LoopID != -1)
            {
                var loopHelper = new EdLoopHelper(edMesh, LoopID);
                var nextLoopHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);
                bool notLinked = (LoopID != nextLoopHelper.GetID()) && (LoopID == nextLoopHelper.RadialNextID);

                return notLinked;
            }

            return true;
        }

        /// <summary>
        /// Two loops on the same edge that start at the same vertex run along it in the same
        /// direction, so their faces wind oppositely. The first repeated start vertex returns true;
        /// for example, loops on faces F and G both starting at vertex 5 give true. No loops gives
        /// false.
        /// </summary>
        public bool IsFlipFaces()
        {
            if (LoopID != -1)
            {
                var loopVertexIDs = new HashSet<int>();
                foreach (var loopID in new RadialLoopIter(GetEdMesh(), GetID()))
                {
                    var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                    if (loopVertexIDs.Contains(loopHelper.VertexID))
                    {
                        return true;
                    }

                    loopVertexIDs.Add(loopHelper.VertexID);
                }
            }

            return false;
        }

        /// <summary>
        /// Compares each radial face's plane with the first one through PlaneEx.IsEquivalent and
        /// stops at the first mismatch; an edge with zero or one face counts as planar.
        /// </summary>
        public bool IsPlaneFaces()
        {
            if (LoopID != -1)
            {
                PlaneEx? plane = null;
                foreach (var faceID in new RadialFaceIter(GetEdMesh(), GetID()))
                {
                    var faceHelper = new EdFaceHelper(GetEdMesh(), faceID);
                    if (!plane.HasValue)
                    {
                        plane = faceHelper.Plane;
                    }
                    else if (!faceHelper.Plane.IsEquivalent(plane.Value))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Averages the endpoints: (0,0,0) and (2,4,0) give (1,2,0).
        /// </summary>
        public Vector3 MiddlePos()
        {
            var v0 = GetEdMesh().VertexPool.GetPos(V0ID);
            var v1 = GetEdMesh().VertexPool.GetPos(V1ID);

            var pos = (v0 + v1) * 0.5f;
            return pos;
        }

        public float EdgeLength
        {
            get
            {
                var v0 = GetEdMesh().VertexPool.GetPos(V0ID);
                var v1 = GetEdMesh().VertexPool.GetPos(V1ID);

                float edgeLength = (v0 - v1).magnitude;
                return edgeLength;
            }
        }

        /// <summary>
        /// Unit vector pointing from V1 toward V0 (v0 - v1); for a zero-length edge Unity's
        /// normalized returns Vector3.zero.
        /// </summary>
        public Vector3 EdgeNormal {
            get {
                var v0 = GetEdMesh().VertexPool.GetPos(V0ID);
                var v1 = GetEdMesh().VertexPool.GetPos(V1ID);
                var normal = (v0 - v1).normalized;

                return normal;
            }
        }

        /// <summary>
        /// Points away from startVertexID: from V0 toward V1 when it is V0ID, otherwise from V1
        /// toward V0, which also covers an ID that is not on this edge.
        /// </summary>
        public Vector3 GetEdgeNormal(int startVertexID)
        {
            var v0 = GetEdMesh().VertexPool.GetPos(V0ID);
            var v1 = GetEdMesh().VertexPool.GetPos(V1ID);
            if (startVertexID != V0ID)
            {
                var normal = (v0 - v1).normalized;
                return normal;
            }
            else
            {
                var normal = (v1 - v0).normalized;
                return normal;
            }
        }

        /// <summary>
        /// When neither endpoint is in the set, GetContainVID gives -1, which takes the V1→V0
        /// branch; when both are in the set, V0 wins.
        /// </summary>
        public Vector3 GetEdgeNormal(HashSet<int> startVertexIDs)
        {
            return GetEdgeNormal(GetContainVID(startVertexIDs));
        }

        /// <summary>
        /// Walks the radial cycle from LoopID and stops when it wraps back to the start, with the
        /// 1000-step cap ending the walk if the links never return. Example: in cycle A→B→C→A,
        /// searching for C checks B, then C, and returns true.
        /// </summary>
        public bool ContainLoop(int searchLoopID)
        {
            if (LoopID != -1)
            {
                if (LoopID == searchLoopID)
                {
                    return true;
                }

                var loopHelper = new EdLoopHelper(edMesh, LoopID);
                for (int i = 0; i < 1000; i++)
                {
                    if (loopHelper.RadialNextID == LoopID)
                    {
                        break;
                    }
                    if (loopHelper.RadialNextID == searchLoopID)
                    {
                        return true;
                    }

                    loopHelper = new EdLoopHelper(edMesh, loopHelper.RadialNextID);
                }
            }

            return false;
        }

        /// <summary>
        /// Returns -1 for an ID that is on neither end.
        /// </summary>
        public int GetAnotherVID(int vID)
        {
            if (vID == V0ID)
            {
                return V1ID;
            }

            if (vID == V1ID)
            {
                return V0ID;
            }

            return -1;
        }

        public int GetContainVID(HashSet<int> vertexIDs)
        {
            if (vertexIDs.Contains(V0ID))
            {
                return V0ID;
            }

            if (vertexIDs.Contains(V1ID))
            {
                return V1ID;
            }

            return -1;
        }

        /// <summary>
        /// Any ID other than V0ID, including one not on this edge, yields V0's position; only V0ID
        /// yields V1's.
        /// </summary>
        public Vector3 GetAnotherVertexPosition(int vID)
        {
            if (vID != V0ID)
            {
                return GetEdMesh().VertexPool.GetPos(V0ID);
            }

            return GetEdMesh().VertexPool.GetPos(V1ID);
        }

        public bool IsVertexInEdge(int vertexID) => vertexID == V0ID || vertexID == V1ID;

        /// <summary>
        /// This getter and the setters below treat any vertex ID other than V0ID as V1ID, so
        /// callers must pass an endpoint.
        /// </summary>
        public int GetDiskNextEdgeID(int vertexID) => vertexID == V0ID ? V0DLNextEdgeID : V1DLNextEdgeID;
        public void SetDiskNextEdgeID(int vertexID, int nextEdgeID)
        {
            if (vertexID == V0ID)
            {
                V0DLNextEdgeID = nextEdgeID;
            }
            else
            {
                V1DLNextEdgeID = nextEdgeID;
            }
        }

        public int GetDiskPrevEdgeID(int vertexID) => vertexID == V0ID ? V0DLPrevEdgeID : V1DLPrevEdgeID;
        public void SetDiskPrevEdgeID(int vertexID, int prevEdgeID)
        {
            if (vertexID == V0ID)
            {
                V0DLPrevEdgeID = prevEdgeID;
            }
            else
            {
                V1DLPrevEdgeID = prevEdgeID;
            }
        }

        /// <summary>
        /// Finds the first radial loop that starts at vertexID and has a successor, and returns
        /// that successor, the loop after this edge in that face; -1 if there is none.
        /// </summary>
        public int GetNextFaceLoopID(int vertexID)
        {
            foreach (var radLoopID in new RadialLoopIter(GetEdMesh(), GetID()))
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), radLoopID);

                if (loopHelper.VertexID == vertexID && loopHelper.LoopNextID != -1)
                {
                    return loopHelper.LoopNextID;
                }
            }

            return -1;
        }

        /// <summary>
        /// Takes the first radial loop that does not start at vertexID and has a predecessor, and
        /// returns that predecessor; -1 if there is none.
        /// </summary>
        public int GetPrevFaceLoopID(int vertexID)
        {
            foreach (var radLoopID in new RadialLoopIter(GetEdMesh(), GetID()))
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), radLoopID);

                if (loopHelper.VertexID != vertexID && loopHelper.LoopPrevID != -1)
                {
                    return loopHelper.LoopPrevID;
                }
            }

            return -1;
        }

        /// <summary>
        /// This and the three methods below map the loop found above to its edge or face, and pass
        /// -1 through unchanged.
        /// </summary>
        public int GetNextFaceEdgeID(int vertexID)
        {
            int loopID = GetNextFaceLoopID(vertexID);
            if (loopID == -1)
            {
                return -1;
            }

            return GetEdMesh().GetLoop(loopID).edge;
        }

        public int GetPrevFaceEdgeID(int vertexID)
        {
            int loopID = GetPrevFaceLoopID(vertexID);
            if (loopID == -1)
            {
                return -1;
            }

            return GetEdMesh().GetLoop(loopID).edge;
        }

        public int GetNextFaceID(int vertexID)
        {
            int loopID = GetNextFaceLoopID(vertexID);
            if (loopID == -1)
            {
                return -1;
            }

            return GetEdMesh().GetLoop(loopID).face;
        }

        public int GetPrevFaceID(int vertexID)
        {
            int loopID = GetPrevFaceLoopID(vertexID);
            if (loopID == -1)
            {
                return -1;
            }

            return GetEdMesh().GetLoop(loopID).face;
        }

        /// <summary>
        /// Splices this edge out of vertexID's disk ring by joining its prev and next to each
        /// other, then resets its own links to -1. If the vertex's anchor edge is this one, the
        /// anchor moves to the next edge, or to -1 when next is this edge itself, meaning it was
        /// the only one. Example: removing E from ring A→E→B→A leaves A→B with B.prev = A.
        /// </summary>
        public void DeleteDiskEdge(int vertexID)
        {
            var prevEdgeID = GetDiskPrevEdgeID(vertexID);
            if (prevEdgeID != -1)
            {
                var prevEdge = new EdEdgeHelper(GetEdMesh(), prevEdgeID);
                prevEdge.SetDiskNextEdgeID(vertexID, GetDiskNextEdgeID(vertexID));
            }

            // Read after the prev edge is patched; that patch changes only the prev edge's link,
            // so this still reads this edge's own successor.
            var nextEdgeID = GetDiskNextEdgeID(vertexID);
            if (nextEdgeID != -1)
            {
                var nextEdge = new EdEdgeHelper(GetEdMesh(), nextEdgeID);
                nextEdge.SetDiskPrevEdgeID(vertexID, GetDiskPrevEdgeID(vertexID));
            }

            var vHelper = new EdVertexHelper(GetEdMesh(), vertexID);
            if (vHelper.EdgeID == GetID())
            {
                if (GetID() == nextEdgeID)
                {
                    vHelper.EdgeID = -1;
                }
                else
                {
                    vHelper.EdgeID = nextEdgeID;
                }
            }

            SetDiskPrevEdgeID(vertexID, -1);
            SetDiskNextEdgeID(vertexID, -1);
        }

        /// <summary>
        /// Links the edge into the disk rings of both endpoints.
        /// </summary>
        public void BuildDiskCycle()
        {
            AppendDiskEdge(V0ID);
            AppendDiskEdge(V1ID);
        }

        /// <summary>
        /// Inserts this edge just before the vertex's anchor edge, at the tail of its circular
        /// ring; a vertex without edges takes this edge as anchor, with next and prev pointing to
        /// itself. Example: appending E to a ring of only A (A.prev = A.next = A) sets E.next = A,
        /// E.prev = A, A.prev = E and then A.next = E, a two-edge ring.
        /// </summary>
        private void AppendDiskEdge(int vertexID)
        {
            var vHelper = new EdVertexHelper(GetEdMesh(), vertexID);
            if (vHelper.EdgeID == -1)
            {
                vHelper.EdgeID = GetID();
                SetDiskNextEdgeID(vertexID, GetID());
                SetDiskPrevEdgeID(vertexID, GetID());
            }
            else
            {
                var newEdge = new EdEdgeHelper(GetEdMesh(), GetID());

                var vEdge = new EdEdgeHelper(GetEdMesh(), vHelper.EdgeID);
                // Read here, before the anchor's prev is overwritten below; reading it afterwards
                // would return this edge.
                var prevEdgeID = vEdge.GetDiskPrevEdgeID(vertexID);

                newEdge.SetDiskNextEdgeID(vertexID, vEdge.GetID());
                newEdge.SetDiskPrevEdgeID(vertexID, vEdge.GetDiskPrevEdgeID(vertexID));
                vEdge.SetDiskPrevEdgeID(vertexID, newEdge.GetID());

                if (prevEdgeID != -1)
                {
                    var prevEdge = new EdEdgeHelper(GetEdMesh(), prevEdgeID);
                    prevEdge.SetDiskNextEdgeID(vertexID, newEdge.GetID());
                }
            }
        }

        /// <summary>
        /// Collects radial faces into a fresh list in iteration order; the list keeps whatever the
        /// iterator yields, while the set-based methods below drop repeats.
        /// </summary>
        public void GetRadialFaceIDs(out List<int> outFaceIDs)
        {
            outFaceIDs = new List<int>();
            foreach (var faceID in new RadialFaceIter(edMesh, GetID()))
            {
                outFaceIDs.Add(faceID);
            }
        }

        public void FindAllFaceIDs(out HashSet<int> outFaceIDs)
        {
            outFaceIDs = new HashSet<int>();
            JoinAllFaceIDs(ref outFaceIDs);
        }

        /// <summary>
        /// Adds to the caller's set, so several edges can merge their faces into one set.
        /// </summary>
        public void JoinAllFaceIDs(ref HashSet<int> refFaceIDs)
        {
            foreach (var faceID in new RadialFaceIter(GetEdMesh(), edgeID))
            {
                refFaceIDs.Add(faceID);
            }
        }

        /// <summary>
        /// Loops without a face (FaceID -1) are treated as hole loops, and their FaceHoleID goes
        /// into the second set.
        /// </summary>
        public void JoinAllFaceAndHoleIDs(ref HashSet<int> refFaceIDs, ref HashSet<int> refFaceHoleIDs)
        {
            foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                if (loopHelper.FaceID != -1)
                {
                    refFaceIDs.Add(loopHelper.FaceID);
                }
                else
                {
                    refFaceHoleIDs.Add(loopHelper.FaceHoleID);

                }
            }
        }


        public void JoinAllLoopIDs(ref HashSet<int> refLoopIDs)
        {
            foreach (var loopID in new RadialLoopIter(GetEdMesh(), edgeID))
            {
                refLoopIDs.Add(loopID);
            }
        }

        /// <summary>
        /// 서로 연결된 Face 개수 셈
        /// </summary>
        /// <returns>연결된 개수</returns>
        public int CountConnectedFaces()
        {
            int count = 0;

            foreach (var faceID in new RadialFaceIter(edMesh, GetID()))
            {
                count++;
            }

            return count;
        }

        public EEdRenderableFlag GetRenderableFlags() => GetEdMesh().EdgePool.GetRenderableFlags(GetID());

        /// <summary>
        /// True when any bit of flags is set, not all of them: with flags A|B, an edge carrying
        /// only A returns true.
        /// </summary>
        public bool CheckRenderableFlags(EEdRenderableFlag flags)
        {
            return (GetRenderableFlags() & flags) != 0;
        }

        /// <summary>
        /// Returns FindClosestPosOnEdge's result together with its closest point; the on-edge flag
        /// it also reports is discarded.
        /// </summary>
        public bool GetClosestPositionDistance(Vector3 pos, out Vector3 closestPos)
        {
            var pos0 = V0Pos;
            var pos1 = V1Pos;

            if (MathUtility.FindClosestPosOnEdge(pos, pos0, pos1, out closestPos, out bool isOnEdge_notUsed))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Compares endpoint IDs in either order, so two different edge IDs spanning the same
        /// vertices compare equal, and so do opposite directions.
        /// </summary>
        public bool IsEqualEdge(EdEdgeHelper edgeHelper)
        {
            return (V0ID == edgeHelper.V0ID && V1ID == edgeHelper.V1ID) || (V0ID == edgeHelper.V1ID && V1ID == edgeHelper.V0ID);
        }

        public override string ToString()
        {
            return GetEdMesh().GetEdge(GetID()).ToString();
        }
    }
}
