/*
 * Walks a face's loops in a partial backup and yields each loop's UV ID, with the reverse option
 * handed to the base iterator.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceUVBackupIter : FaceElemBackupIter
    {
        public FaceUVBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID, bool inReverseBackupIter = false) : base(inEdMesh, inFaceID, inReverseBackupIter) { }

        protected override int GetCurrentElem()
        {
            return edMesh.LoopGetUVID(currentLoopID);
        }
    }
}
