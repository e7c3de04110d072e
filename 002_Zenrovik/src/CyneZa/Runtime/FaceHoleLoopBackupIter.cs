/*
 * Reports each step's loop ID itself as the element of the base face-hole backup walk.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleLoopBackupIter : FaceHoleElemBackupIter
    {
        public FaceHoleLoopBackupIter(EdMeshPartialBackup inEdMesh, int inFaceHoleID) : base(inEdMesh, inFaceHoleID) { }

        protected override int GetCurrentElem()
        {
            return currentLoopID;
        }
    }
}
