/*
 * Edge iterators for a face hole, one over a partial backup and one over the live mesh. The base
 * classes step currentLoopID around the hole, and each override maps the current loop to its edge
 * ID.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleEdgeBackupIter : FaceHoleElemBackupIter
    {
        public FaceHoleEdgeBackupIter(EdMeshPartialBackup inEdMesh, int inFaceHoleID) : base(inEdMesh, inFaceHoleID) { }

        protected override int GetCurrentElem() { return edMesh.LoopGetEdgeID(currentLoopID); }
    }

    public class FaceHoleEdgeIter : FaceHoleElemIter
    {
        public FaceHoleEdgeIter(EdMesh inEdMesh, int inFaceHoleID) : base(inEdMesh, inFaceHoleID) { }

        protected override int GetCurrentElem() { return edMesh.LoopPool.GetEdgeID(currentLoopID); }
    }
}
