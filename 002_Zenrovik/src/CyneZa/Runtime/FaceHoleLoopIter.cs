/*
 * Iterates a face hole's loop IDs by returning the base walk's current loop as each element.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleLoopIter : FaceHoleElemIter
    {
        public FaceHoleLoopIter(EdMesh inEdMesh, int inFaceHoleID)
            : base(inEdMesh, inFaceHoleID)
        {
        }

        protected override int GetCurrentElem()
        {
            return currentLoopID;
        }
    }
}
