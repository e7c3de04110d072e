/*
 * Turns one multi-UV channel on or off. BackupData must run first: it records the channel's
 * current state and, when an enabled channel is being disabled, copies the channel's per-loop UV
 * ID array and saves each live UV to EdMeshBackup. Execute then kills the channel's UVs before
 * switching it off, and undo restores the flag and the ID array. Both refresh the faces'
 * unwrapped-channel state.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class SetEnableMultiChannelUVCommand : UVEditorCommand
    {
        [SerializeField]
        public int UVChannel;
        [SerializeField]
        public bool ChannelEnable;
        [SerializeField]
        bool ChannelEnableBackup;
        /// <summary>
        /// Copy of the channel's array, indexed by loop ID with UV IDs as values; null unless an
        /// enabled channel was being disabled.
        /// </summary>
        [SerializeField]
        int[] multiUVChannelUVID = null;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // This also covers enabling a channel that is already on, which changes nothing.
            if (ChannelEnable == ChannelEnableBackup)
            {
                return;
            }
            else if (ChannelEnableBackup && !ChannelEnable)
            {
                var uvPool = GetEdMesh().UVPool;
                foreach (var currentLoopID in GetEdMesh().LoopPool.MultiUVs[UVChannel])
                {
                    // Entries hold UV IDs; -1 and IDs that are no longer alive are skipped.
                    if (currentLoopID != -1 && uvPool.IsAlive(currentLoopID))
                    {
                        GetEdMesh().KillUV(currentLoopID);
                    }
                }
            }

            GetEdMesh().LoopPool.SetMultiUVEnable(UVChannel, ChannelEnable);
            GetEdMesh().FacePool.UpdateUnwrappedChannel(GetEdMesh());
        }

        public override void BackupData()
        {
            base.BackupData();
            
            ChannelEnableBackup = GetEdMesh().LoopPool.GetMultiUVEnabled(UVChannel);

            if (ChannelEnableBackup && !ChannelEnable)
            {
                multiUVChannelUVID = new int[GetEdMesh().LoopPool.MultiUVs[UVChannel].Length];
                Array.Copy(GetEdMesh().LoopPool.MultiUVs[UVChannel], multiUVChannelUVID, multiUVChannelUVID.Length);
                var currentUVPool = GetEdMesh().UVPool;
                foreach (var currentLoopID in new LoopIter(GetEdMesh()))
                {
                    if (currentUVPool.IsAlive(multiUVChannelUVID[currentLoopID]))
                    {
                        EdMeshBackup.SaveUV(multiUVChannelUVID[currentLoopID], GetEdMesh());
                    }
                }
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            GetEdMesh().LoopPool.SetMultiUVEnable(UVChannel, ChannelEnableBackup);
            // The ID array is put back only when the channel was enabled before and a copy was
            // taken.
            if (ChannelEnableBackup && multiUVChannelUVID != null)
            {
                Array.Copy(multiUVChannelUVID, GetEdMesh().LoopPool.MultiUVs[UVChannel], multiUVChannelUVID.Length);
            }
            GetEdMesh().FacePool.UpdateUnwrappedChannel(GetEdMesh());
        }
    }
}
