/*
 * Walks the edges around both ends of a start edge. It first steps through the disk of edges at
 * the V0 vertex; on coming back to the start edge it switches to V1 and continues. It stops when
 * that second walk returns to the start edge.
 */
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class EdgeGrowTracker : UMXTracker
    {
        public EdgeGrowTracker(EdMesh inEdMesh, int inEdgeID) : base(inEdMesh, inEdgeID)
        {
            currentVertexID = edMesh.EdgePool.GetV0ID(initElemID);
        }

        protected override bool StepNext()
        {
            EdEdgeHelper prevEdgeHelper = new EdEdgeHelper(edMesh, Current);

            Current = prevEdgeHelper.GetDiskNextEdgeID(currentVertexID);

            //See if loop the V0 edge
            if (Current == initElemID && currentVertexID == edMesh.EdgePool.GetV0ID(initElemID))
            {
                currentVertexID = edMesh.EdgePool.GetV1ID(initElemID);
                // Recursing once skips the start edge itself, so the V1 walk begins with its first
                // neighbour.
                return StepNext();
            }

            //See if loop the V1 edge
            return !(Current == initElemID && currentVertexID == edMesh.EdgePool.GetV1ID(initElemID));
        }

        private int currentVertexID = -1;
    }
}
