/*
 * Iterates the mesh's face-hole pool through the shared ElemIter base.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleIter : ElemIter
    {
        public FaceHoleIter(EdMesh inMesh) : base(inMesh.FaceHolePool)
        {
        }
    }
}
