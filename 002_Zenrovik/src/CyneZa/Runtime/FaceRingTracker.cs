/*
 * Steps outward from two adjacent starting faces along a chain of edges that begins at their
 * shared edge, yielding the faces around each edge. It walks one direction from the shared edge's
 * V0 end, then restarts from its V1 end. It stops at a non-quad face, when edges run out, or on
 * returning to the shared edge. Direction, current edge, current radial loop and last vertex carry
 * state between StepNext calls.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceRingTracker : UMXTracker
    {
        byte stepDir = 0;

        int initFace0ID { get => initElemID; }
        readonly int initFace1ID = EdBuilder.InvalidID;
        int currentLoopID = EdBuilder.InvalidID;
        readonly int initEdgeID = EdBuilder.InvalidID;
        int currentEdgeID = EdBuilder.InvalidID;
        int lastVID = EdBuilder.InvalidID;

        public FaceRingTracker(EdMesh inEdMesh, int inFace0ID, int inFace1ID)
            : base(inEdMesh, inFace0ID)
        {
            this.initFace1ID = inFace1ID;
            // The two starting faces must share an edge, which anchors both directions.
            this.initEdgeID = EdMeshUtility.FindSharedEdge(this.edMesh, this.initFace0ID, this.initFace1ID);
            Debug.Assert(this.initEdgeID != EdBuilder.InvalidID);
        }

        protected override bool StepNext()
        {
            // The first step yields the second starting face before any edge walking.
            if (Current == initFace0ID && stepDir == 0)
            {
                Current = initFace1ID;
                return true;
            }

            if (currentEdgeID == EdBuilder.InvalidID)
            {
                currentEdgeID = initEdgeID;
                lastVID = stepDir == 0 ? edMesh.EdgePool.GetV0ID(currentEdgeID) : edMesh.EdgePool.GetV1ID(currentEdgeID);
            }

            if (currentLoopID == EdBuilder.InvalidID)
            {
                if (Current != EdBuilder.InvalidID)
                {
                    EdFaceHelper currentFaceHelper = new EdFaceHelper(this.edMesh, Current);
                    // A non-quad face ends the current direction. In direction 0 the walk resets
                    // and restarts from the shared edge's V1 end; in direction 1 iteration stops.
                    if (currentFaceHelper.VertexNum != 4)
                    {
                        if (stepDir == 0)
                        {
                            stepDir = 1;
                            currentEdgeID = EdBuilder.InvalidID;
                            Current = EdBuilder.InvalidID;
                            return StepNext();
                        }
                        else
                        {
                            return false;
                        }

                    }
                }

                // Moves to the next edge from lastVID and flips lastVID to that edge's far end, so
                // the following call continues from there.
                currentEdgeID = EdMeshUtility.FindNextLoopEdge(edMesh, currentEdgeID, lastVID);
                if (currentEdgeID != EdBuilder.InvalidID)
                {
                    var edgeHelper = new EdEdgeHelper(edMesh, currentEdgeID);
                    lastVID = edgeHelper.V0ID == lastVID ? edgeHelper.V1ID : edgeHelper.V0ID;

                    currentLoopID = GetFirstLoopIDOfCurrentEdge();
                }
                else
                {
                    if (stepDir == 0)
                    {
                        stepDir = 1;
                        currentEdgeID = EdBuilder.InvalidID;
                        return StepNext();
                    }
                }
            }
            else
            {
                var loopHelper = new EdLoopHelper(edMesh, currentLoopID);
                currentLoopID = loopHelper.RadialNextID;
                // Returning to the first loop means every face on this edge was yielded, so the
                // walk moves on to the next edge.
                if (currentLoopID == GetFirstLoopIDOfCurrentEdge())
                {
                    currentLoopID = EdBuilder.InvalidID;
                    return StepNext();
                }
            }

            // Reaching the shared edge again means the ring closed, and an invalid edge means
            // direction 1 ran out; both end the iteration.
            if (currentEdgeID != EdBuilder.InvalidID && currentEdgeID != initEdgeID)
            {
                Current = GetCurrentFace();
                return true;
            }

            return false;
        }

        private int GetFirstLoopIDOfCurrentEdge()
        {
            var edgeHelper = new EdEdgeHelper(edMesh, currentEdgeID);
            return edgeHelper.LoopID;
        }

        private int GetCurrentFace()
        {
            var loopHelper = new EdLoopHelper(edMesh, currentLoopID);
            return loopHelper.FaceID;
        }
    }
}
