/*
 * Walks an edge loop out from a starting edge, one edge per step, stepping past vertices that have
 * exactly four edges. It can also walk around a large face next to the starting edge. The
 * constructor checks the two faces on the starting edge; if one has five or more vertices, it
 * becomes the hub face, and StepNext simply follows that face's loop ring until it returns to the
 * starting edge. Otherwise the walk first leaves the V0 end of the starting edge. When that side
 * stops, the walk restarts from the V1 end, unless the loop has already closed there. lastVID
 * tracks the vertex the walk currently stands on.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class EdgeLoopBothSideFaceTracker : UMXTracker
    {
        /// <summary>
        /// Zero while walking away from V0 and one while walking away from V1. Hub-face walks set
        /// it to one at once, so they never turn back.
        /// </summary>
        private byte stepDir;
        private int lastVID = -1;
        private readonly int hubFaceID = -1;

        public EdgeLoopBothSideFaceTracker(EdMesh inEdMesh, int inEdgeID) : base(inEdMesh, inEdgeID)
        {
            // Starting on V0 makes the first direction walk away from V0.
            lastVID = edMesh.EdgePool.GetV0ID(initElemID);
            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, initElemID);
            if (edgeHelper.CountConnectedFaces() == 2)
            {
                int[] connectedFaces = new int[2];
                int index = 0;
                foreach (var lFaceID in new RadialFaceIter(edMesh, initElemID))
                {
                    connectedFaces[index++] = (lFaceID);
                }

                EdFaceHelper[] candiateFaces = new EdFaceHelper[2]
                    { new EdFaceHelper(edMesh, connectedFaces[0]), new EdFaceHelper(edMesh, connectedFaces[1]) };
                // The first face wins a tie in vertex count. For example, with faces of 6 and 6
                // vertices, the first face becomes the hub; with 4 and 5, the second does; with 4
                // and 4, there is no hub.
                if (candiateFaces[0].VertexNum >= candiateFaces[1].VertexNum && candiateFaces[0].VertexNum >= 5)
                {
                    hubFaceID = candiateFaces[0].GetID();
                    stepDir = 1;
                }
                else if (candiateFaces[1].VertexNum >= 5)
                {
                    hubFaceID = candiateFaces[1].GetID();
                    stepDir = 1;
                }
            }
        }

        protected override bool StepNext()
        {
            EdEdgeHelper tempHelper = new EdEdgeHelper(edMesh, initElemID);
            // Around a hub face, the next edge is the one on the loop that follows the current
            // edge's loop inside that face.
            if (hubFaceID != -1)
            {
                EdFaceHelper hubFaceHelper = new EdFaceHelper(edMesh, hubFaceID);
                int foundLoopID = hubFaceHelper.FindLoopByEdgeID(Current);
                Current = edMesh.LoopPool.GetEdgeID(edMesh.LoopPool.GetLoopNextID(foundLoopID));
            }
            else
            {
                // This checks the starting edge, not the current one. A border starting edge ends
                // a non-hub walk at once.
                if (tempHelper.IsBorder())
                {
                    return false;
                }

                Current = EdMeshUtility.FindNextLoopEdge(edMesh, Current, lastVID);
            }

            // originVID is the vertex shared by the previous edge and the new Current. CanStepNext
            // tests the valence at that vertex.
            int originVID = lastVID;
            if (Current != -1 && hubFaceID == -1)
            {
                EdEdgeHelper currentHelper = new EdEdgeHelper(edMesh, Current);
                lastVID = currentHelper.GetAnotherVID(lastVID);
            }

            if (stepDir == 0)
            {
                if (CanStepNext(originVID))
                    return true;
                else
                {
                    // If the forward walk ended on the V1 end of the starting edge, the loop has
                    // closed, so there is no second side to walk.
                    if (edMesh.EdgePool.GetV1ID(initElemID) == originVID)
                    {
                        return false;
                    }

                    // Turns around: the walk restarts from the starting edge, standing on V1, and
                    // continues through MoveNext.
                    stepDir = 1;
                    Current = initElemID;
                    lastVID = edMesh.EdgePool.GetV1ID(initElemID);
                    return MoveNext();
                }
            }
            return CanStepNext(originVID);
        }

        /// <summary>
        /// A non-hub step is accepted only when the new edge exists, is not a border, is not the
        /// starting edge, and the vertex it passed through has exactly four edges. For example,
        /// arriving at a pole with five edges ends that side of the walk.
        /// </summary>
        private bool CanStepNext(int inLastVID)
        {
            EdEdgeHelper currentHelper = new EdEdgeHelper(edMesh, Current);
            if (Current == -1)
            {
                return false;
            }

            if (hubFaceID != -1)
            {
                return Current != initElemID;
            }

            if (currentHelper.IsBorder())
            {
                return false;
            }

            EdVertexHelper lastVertex = new EdVertexHelper(edMesh, inLastVID);
            return Current != -1 && initElemID != Current && lastVertex.CountConnectedEdges() == 4;
        }

        
    }
}
