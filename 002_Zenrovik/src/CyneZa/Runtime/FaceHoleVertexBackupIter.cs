/*
 * Specializes the face-hole element iteration over a partial mesh backup so that each visited loop
 * yields its vertex ID.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleVertexBackupIter : FaceHoleElemBackupIter
    {
        public FaceHoleVertexBackupIter(EdMeshPartialBackup inEdMesh, int inFaceHoleID) : base(inEdMesh, inFaceHoleID)
        {
        }

        protected override int GetCurrentElem()
        {
            return edMesh.LoopGetVertexID(currentLoopID);
        }
    }
}
