/*
 * Walks one face's loops in a partial backup, optionally reversed, and yields each loop's vertex
 * ID instead of its loop ID.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceVertexBackupIter : FaceElemBackupIter
    {
        public FaceVertexBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID, bool inReverseBackupIter = false) :
            base(inEdMesh, inFaceID, inReverseBackupIter)
        {
        }

        protected override int GetCurrentElem()
        {
            return edMesh.LoopGetVertexID(currentLoopID);
        }
    }
}
