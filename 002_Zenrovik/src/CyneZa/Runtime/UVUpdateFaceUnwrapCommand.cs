/*
 * Undoable command that sets the unwrapped flags of faces from their loops' UVs: after loops have
 * been given UVs or lost them, a face counts as unwrapped in a channel when its entry loop has a
 * live UV there. Execution keeps each face's flags in RestoreUnwrappedChannels; undo writes them
 * back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVUpdateFaceUnwrapCommand : UVEditorCommand
    {
        [field: SerializeField]
        public int[] FaceIDs { get; set; }

        [SerializeField]
        internal byte[] RestoreUnwrappedChannels;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public UVUpdateFaceUnwrapCommand()
        {
        }

        public UVUpdateFaceUnwrapCommand(IEnumerable<int> inFaceIDs)
        {
            FaceIDs = inFaceIDs.ToArray();
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var facePool = GetEdMesh().FacePool;
            RestoreUnwrappedChannels = FaceIDs.Select(faceID => facePool.GetUnwrapChannel(faceID)).ToArray();
            facePool.UpdateUnwrappedChannel(GetEdMesh(), FaceIDs);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            for (int i = 0; i < FaceIDs.Length; i++)
            {
                GetEdMesh().FacePool.SetUnwrapChannel(FaceIDs[i], RestoreUnwrappedChannels[i]);
            }
        }
    }
}
