/*
 * Adds one UV at UVPos, binds it to vertex VertexID and publishes its ID as NewUVID. Undo kills
 * that same UV, and BackupData stores the vertex so its state can be restored.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CreateUVCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Serialized with the command so that OnUndo removes the UV made by OnExecute.
        /// </summary>
        [SerializeField] private int newUVID = -1;

        [field: SerializeField]
        public int VertexID { get; set; }
        [field: SerializeField]
        public Vector2 UVPos { get; set; }

        public CreateUVCommand() { }

        public CreateUVCommand(int inVertexID, Vector2 inUVPos)
        {
            VertexID = inVertexID;
            UVPos = inUVPos;
        }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            newUVID = GetEdMesh().CreateUV(UVPos);
            GetEdMesh().UVPool.SetVertexID(newUVID, VertexID);
            NewUVID = newUVID;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            GetEdMesh().KillUV(newUVID);
        }

        public override void BackupData()
        {
            base.BackupData();
            // Stores vertex VertexID in the backup, because OnExecute changes which UV that vertex
            // is linked to.
            EdMeshBackup.SaveVertex(VertexID, GetEdMesh());
        }

        [field: SerializeField]
        public int NewUVID { get; private set; }
    }
}
