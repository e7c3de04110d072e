/*
 * Base command that snapshots the source mesh's rigging data before execution, restores it after
 * undo and marks weights for rebuild; its Execute and Undo do nothing.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class RiggingCommand : UMXModelerCommandBase
    {
        [UnityEngine.SerializeField]
		private RiggingDataBackup prevRiggingData;

        protected override void OnPreExecute()
        {
            base.OnPreExecute();
            // The snapshot is taken once and never on redo, so it keeps the state from before the
            // first run.
            if (this.prevRiggingData == null && !UMXCommandService.IsRedoing)
            {
                this.prevRiggingData = this.GetModeler().SourceMesh.RiggingData.GetBackupRiggingData();
            }
        }

        internal override void OnPostUndo()
        {
            base.OnPostUndo();
            this.GetModeler().SourceMesh.RiggingData.RestoreRiggingData(this.prevRiggingData);
            this.GetEdMesh().MeshCache.MarkAllHints(EdBuildHint.Weight);
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }
    }
}
