/*
 * Iterates a face's loops through FaceElemIter, yielding each loop's vertex ID instead of the loop
 * ID.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceVertexIter : FaceElemIter
    {
        public FaceVertexIter(EdMesh inEdMesh, int inFaceID, bool inReverseIter = false) : base(inEdMesh, inFaceID, inReverseIter)
        {
        }

        protected override int GetCurrentElem() => edMesh.LoopPool.GetVertexID(currentLoopID);
    }
}
