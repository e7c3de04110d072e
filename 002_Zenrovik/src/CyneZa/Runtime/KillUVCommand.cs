/*
 * Removes a single UV from the edited mesh. Verify passes only while that UV is alive in the UV
 * pool. BackupData stores the UV through EdMeshBackup. OnUndo does nothing in this class.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillUVCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public int UVID { get; set; }

        public KillUVCommand(int inUVID)
        {
            UVID = inUVID;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            GetEdMesh().KillUV(UVID);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }

        public override bool Verify()
        {
            return GetEdMesh().UVPool.IsAlive(UVID);
        }

        public override void BackupData()
        {
            EdMeshBackup.SaveUV(UVID, GetEdMesh());
        }
    }
}
