/*
 * Walks a strip of quads across a mesh, one face per StepNext, starting from two adjacent faces
 * and crossing each face through the edge opposite the one it entered by. The first pass goes from
 * face 0 into face 1 and onward. When the strip ends at a border, a non-quad face or a triangle,
 * TurnAround restarts from face 0 and walks away from face 1. The walk stops on returning to face
 * 0, when the second pass ends, or at maxStepCount.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceLoopTracker : UMXTracker
    {
        private byte stepDir = 0x0;          /* initial loop direction first, mirrored after */
        private int stepCounter = 0;

        private int initFace0ID => initElemID;
        private readonly int initFace1ID = -1;
        private int currentEdgeID = -1;

        private int maxStepCount = -1;

        public FaceLoopTracker(EdMesh inEdMesh, int inFace0ID, int inFace1ID, int inMaxStepCount = -1) : base(inEdMesh, inFace0ID)
        {
            this.initFace1ID = inFace1ID;
            this.currentEdgeID = GetInitSharedEdgeID();
            this.maxStepCount = inMaxStepCount;

            Debug.Assert(this.currentEdgeID != -1);
        }

        protected override bool StepNext()
        {
            // The counter is bumped before the test, so with maxStepCount 5 the fifth call stops;
            // -1 means no cap.
            if (this.maxStepCount != -1 && ++this.stepCounter >= maxStepCount)
            {
                Debug.LogWarning($"maxStepCount : {this.maxStepCount}. Face Loop iteration ends because the step counter exceeds the max step count.");
                return false;
            }

            // The first step of the first pass goes straight to face 1 across the shared edge set
            // in the constructor.
            if (this.Current == initFace0ID && this.stepDir == 0)
            {
                this.Current = initFace1ID;

                return true;
            }

            EdFaceHelper faceHelper = new EdFaceHelper(edMesh, this.Current);

            var vertexNum = faceHelper.VertexNum;

            if (vertexNum == 4 || vertexNum == 3)
            {
                this.currentEdgeID = faceHelper.FindOppositeEdge(this.currentEdgeID);

                if (this.currentEdgeID != -1)
                {
                    foreach (var nextFaceID in new RadialFaceIter(edMesh, currentEdgeID))
                    {
                        if (nextFaceID == this.Current)
                        {
                            continue;
                        }

                        // vertexNum is 3 or 4 here, so only a quad moves on; reaching face 0 again
                        // means a closed ring and ends the walk.
                        if (vertexNum > 3)
                        {
                            this.Current = nextFaceID;

                            return (this.Current != this.initElemID);
                        }

                        break;
                    }

                    if (this.stepDir == 0)
                    {
                        return TurnAround();
                    }
                }
            }
            else if (this.stepDir == 0)
            {
                return TurnAround();
            }

            return false;
        }

        /// <summary>
        /// Starts the second pass back at face 0 with the shared edge: StepNext now skips the jump
        /// to face 1 and crosses face 0's opposite edge instead, and this call also counts toward
        /// maxStepCount.
        /// </summary>
        private bool TurnAround()
        {
            this.stepDir = 0x1;  /* skip 'initial' face in second pass */
            this.Current = initFace0ID;
            this.currentEdgeID = this.GetInitSharedEdgeID();

            return StepNext();
        }

        private int GetInitSharedEdgeID()
        {
            return EdMeshUtility.FindSharedEdge(edMesh, this.initFace0ID, this.initFace1ID);
        }
    }
}
