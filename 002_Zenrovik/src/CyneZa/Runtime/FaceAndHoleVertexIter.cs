/*
 * Turns the base face-and-hole loop walk into vertex IDs by reading the vertex of the current
 * loop.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceAndHoleVertexIter : FaceAndHoleElemIter
    {
        public FaceAndHoleVertexIter(EdMesh inEdMesh, int inFaceID) : base(inEdMesh, inFaceID)
        {
        }

        protected override int GetCurrentElem()
        {
            return edMesh.LoopPool.GetVertexID(currentLoopID);
        }
    }
}
