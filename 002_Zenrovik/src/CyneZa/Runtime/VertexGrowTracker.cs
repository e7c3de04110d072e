/*
 * Steps around a vertex's disk of edges. At each step it reports the vertex at the far end of the
 * edge reached, so it visits the vertex's neighbours.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class VertexGrowTracker : UMXTracker
    {
        readonly int initEdgeID = -1;
        int currentDiskEdgeID = -1;
        private bool cycled = false;

        public VertexGrowTracker(EdMesh inEdMesh, int inVertexID)
            : base(inEdMesh, inVertexID)
        {
            var selfHelper = new EdVertexHelper(edMesh, initElemID);
            initEdgeID = selfHelper.EdgeID;
            currentDiskEdgeID = initEdgeID;
        }

        protected override bool StepNext()
        {
            // Also covers a vertex whose stored edge is -1: it yields nothing.
            if (cycled || currentDiskEdgeID == -1)
                return false;

            var curHelper = new EdEdgeHelper(edMesh, currentDiskEdgeID);
            currentDiskEdgeID = curHelper.GetDiskNextEdgeID(initElemID);
            Current = edMesh.EdgePool.GetV0ID(currentDiskEdgeID) == initElemID ?
                edMesh.EdgePool.GetV1ID(currentDiskEdgeID) : edMesh.EdgePool.GetV0ID(currentDiskEdgeID);

            // The step that returns to the initial edge still reports its neighbour before
            // stopping. With edges A, B, C starting at A, the tracker reports the far vertices of
            // B, C and then A.
            cycled = currentDiskEdgeID == initEdgeID;
            return true;
        }
    }
}
