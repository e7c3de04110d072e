/*
 * Undoable command that resets the source mesh's bone poses. It keeps a serialized copy of the
 * poses, which undo writes back onto each bone transform.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ResetPosesCommand : UMXModelerCommandBase
    {
        [SerializeField] private bool backup = false;
        [SerializeField] private UMXTRS[] backupUMXTRS;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The copy is taken only on the first run, so a redo keeps the original poses rather
            // than the reset ones.
            if (!backup)
            {
                backupUMXTRS = GetModeler().SourceMesh.RiggingData.GetPosesData();
                backup = true;
            }

            GetModeler().SourceMesh.ResetPoses();
        }
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            if (backup)
            {
                for (int i = 0; i < GetModeler().SourceMesh.RiggingData.AllBonesTransform.Length; ++i)
                {
                    backupUMXTRS[i].SetTransformLocalData(GetModeler().SourceMesh.RiggingData.AllBonesTransform[i]);
                }
            }
        }
    }

}
