/*
 * Iterates the UV IDs of a face hole's loops, in loop order, on one UV channel.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleUVIter : FaceHoleElemIter
    {
        protected readonly int UVChannel = -1;

        public FaceHoleUVIter(EdMesh inEdMesh, int inFaceHoleID, int uvChannel = 0) : base(inEdMesh, inFaceHoleID)
        {
            UVChannel = uvChannel;
        }

        protected override int GetCurrentElem()
        {
            return edMesh.LoopPool.GetMultiUVChannelUVID(currentLoopID, UVChannel);
        }
    }
}
