/*
 * Iterates a mesh's face IDs by handing its FacePool to ElemIter.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceIter : ElemIter
    {
        public FaceIter(EdMesh inMesh) : base(inMesh.FacePool) { }
    }
}
