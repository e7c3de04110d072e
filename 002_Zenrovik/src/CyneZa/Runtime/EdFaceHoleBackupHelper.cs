/*
 * Pairs a partial mesh backup with one face hole ID and reads that hole's data from the backup. It
 * reads its face, entry loop and its next and previous holes in the chain. Both fields are
 * readonly, so the pairing is fixed once the struct is built.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public struct EdFaceHoleBackupHelper
    {
        private readonly EdMeshPartialBackup edMeshBackup;
        private readonly int holeID;

        public EdMeshPartialBackup GetEdMeshBackup()
        {
            return edMeshBackup;
        }

        public int GetID()
        {
            return holeID;
        }

        public EdFaceHoleBackupHelper(EdMeshPartialBackup inEdMesh, int inHoleID)
        {
            edMeshBackup = inEdMesh;
            holeID = inHoleID;
        }

        /// <summary>
        /// Every accessor goes through GetEdMeshBackup and GetID, so all of them query the same
        /// hole record in the same backup.
        /// </summary>
        public EdFaceHole GetFaceHole()
        {
            return GetEdMeshBackup().GetFaceHole(GetID());
        }

        public int GetFaceID()
        {
            return GetEdMeshBackup().FaceHoleGetFaceID(GetID());
        }

        public int GetEntryLoopID()
        {
            return GetEdMeshBackup().FaceHoleGetEntryLoopID(GetID());
        }

        public int GetNextHoleID()
        {
            return GetEdMeshBackup().FaceHoleGetNextHoleID(GetID());
        }

        public int GetPrevHoleID()
        {
            return GetEdMeshBackup().FaceHoleGetPrevHoleID(GetID());
        }

        public override string ToString()
        {
            var edu = GetEdMeshBackup().GetUV(GetID());
            return edu.ToString();
        }
    }
}
