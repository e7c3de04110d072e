/*
 * Reads a loop through an EdMeshPartialBackup instead of the live EdMesh, like the other backup
 * helpers: a loop that was saved gives its backed-up links, any other loop the mesh's.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public struct EdLoopBackupHelper
    {
        readonly EdMeshPartialBackup edMeshBackup;
        readonly int loopID;

        public EdMeshPartialBackup GetEdMeshBackup()
        {
            return this.edMeshBackup;
        }

        public int GetID()
        {
            return this.loopID;
        }

        public EdLoopBackupHelper(EdMeshPartialBackup inEdMesh, int inLoopID)
        {
            this.edMeshBackup = inEdMesh;
            this.loopID = inLoopID;
        }

        public EdLoop GetLoop()
        {
            return GetEdMeshBackup().GetLoop(GetID());
        }

        public int VertexID { get { return GetEdMeshBackup().LoopGetVertexID(GetID()); } }
        public int EdgeID { get { return GetEdMeshBackup().LoopGetEdgeID(GetID()); } }
        public int FaceID { get { return GetEdMeshBackup().LoopGetFaceID(GetID()); } }
        public int UVID { get { return GetEdMeshBackup().LoopGetUVID(GetID()); } }
        public int RadialNextID { get { return GetEdMeshBackup().LoopGetRadialNextID(GetID()); } }
        public int LoopNextID { get { return GetEdMeshBackup().LoopGetLoopNextID(GetID()); } }
        public int LoopPrevID { get { return GetEdMeshBackup().LoopGetLoopPrevID(GetID()); } }

        /// <summary>
        /// The UV ID of the previous loop in the face, or -1 when there is none.
        /// </summary>
        public int GetPrevLoopUVID()
        {
            int prevID = LoopPrevID;
            return prevID == -1 ? -1 : GetEdMeshBackup().LoopGetUVID(prevID);
        }
    }
}
