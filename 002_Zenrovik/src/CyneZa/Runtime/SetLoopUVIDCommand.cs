/*
 * Undoable command that assigns UV IDs to mesh loops in a single UV channel. LoopIDs and UVIDs are
 * parallel arrays. Execution records each loop's current UV ID in RestoreUVIDs, writes the new ID
 * and flags the loops with the UV hint. Undo writes the recorded IDs back and flags the loops
 * again.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class SetLoopUVIDCommand : UVEditorCommand
    {
        [field: SerializeField] public int[] LoopIDs { get; set; }

        [field: SerializeField] public int[] UVIDs { get; set; }

        [SerializeField] internal int[] RestoreUVIDs;
        [SerializeField] public int UVChannel;

        public override EdBuildHint BuildHint => EdBuildHint.All;
        public SetLoopUVIDCommand()
        {
        }

        /// <summary>
        /// Gives every loop the same UV ID. Null loop IDs leave both arrays null, and OnExecute
        /// requires LoopIDs to be set.
        /// </summary>
        public SetLoopUVIDCommand(int uvChannel, IEnumerable<int> inLoopIDs, int inUVID)
        {
            UVChannel = uvChannel;
            if (inLoopIDs != null)
            {
                LoopIDs = inLoopIDs.ToArray();
                UVIDs = new int[LoopIDs.Length];
                for (int i = 0; i < UVIDs.Length; ++i)
                {
                    UVIDs[i] = inUVID;
                }
            }
        }

        /// <summary>
        /// Array lengths are not checked here. OnExecute indexes UVIDs by loop position, so UVIDs
        /// must be at least as long as LoopIDs.
        /// </summary>
        public SetLoopUVIDCommand(int uvChannel, IEnumerable<int> inLoopIDs, IEnumerable<int> inUVIDs)
        {
            UVChannel = uvChannel;
            if (inLoopIDs != null)
            {
                LoopIDs = inLoopIDs.ToArray();
            }
            if (inUVIDs != null)
            {
                UVIDs = inUVIDs.ToArray();
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // RestoreUVIDs is recaptured on every execute, so a redo stores the values present at
            // that moment, and undo then restores those.
            RestoreUVIDs = new int[LoopIDs.Length];
            for (int i = 0; i < LoopIDs.Length; ++i)
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), LoopIDs[i]);
                RestoreUVIDs[i] = loopHelper.GetUVID(UVChannel);
                loopHelper.SetUVID(UVIDs[i], UVChannel);
            }
            GetEdMesh().MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.UV);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Relies on RestoreUVIDs from an earlier OnExecute with the same LoopIDs.
            for (int i = 0; i < LoopIDs.Length; ++i)
            {
                var loopHelper = new EdLoopHelper(GetEdMesh(), LoopIDs[i]);
                loopHelper.SetUVID(RestoreUVIDs[i], UVChannel);
            }
            GetEdMesh().MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.UV);
        }
    }
}
