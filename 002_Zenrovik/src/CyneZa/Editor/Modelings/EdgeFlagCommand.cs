/*
 * Sets and clears the UV-seam flag on edges, stored as flag entries in an extra pool keyed by edge
 * ID. The abstract base supplies EdgeIDs as the pool keys and reports the UVs build hint. It
 * snapshots the pool in BackupData and restores that snapshot on undo, so each subclass only
 * implements the forward change in OnExecute. Unmarking deletes an entry once no flag is left on
 * it; marking creates the entry first when the edge has none.
 */
using System;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    [Serializable]
    public abstract class EdgeFlagCommand : ExtraPoolCommand<EdEdgeFlagPool, EdEdgeFlag>
    {
        [SerializeField] public int[] EdgeIDs;

        protected override int[] KeyIDs => this.EdgeIDs;

        public override EdBuildHint BuildHint => EdBuildHint.UVs;

        public override void BackupData()
        {
            base.BackupData();
            this.BackupExtraPoolData();
        }
        /// <summary>
        /// Undo restores the pool snapshot from BackupData instead of reversing each edge's flag.
        /// </summary>
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            this.UndoExtraPoolData();
        }
    }
    [Serializable]
    public class UnmarkEdgeSeamCommand : EdgeFlagCommand
    {
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();
            for (int i = 0; i < EdgeIDs.Length; i++)
            {
                int id = pool.GetExtraID(EdgeIDs[i]);
                if (id != -1)
                {
                    pool.UnmarkFlag(id, EdgeFlag.UVSeam);
                    // An entry is deleted only when its flag value drops to zero, so an edge that
                    // still carries other flags keeps its entry.
                    if (pool.GetFlag(id) == 0) {
                        pool.KillExtraID(id);
                    }

                }
            }
        }
    }
    [Serializable]
    public class MarkEdgeSeamCommand : EdgeFlagCommand
    {
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var pool = GetPool();
            for (int i = 0; i < EdgeIDs.Length; i++)
            {
                int id = pool.GetExtraID(EdgeIDs[i]);
                // An edge with no entry gets a fresh ID bound to it before the flag is set.
                if (id == -1)
                {
                    id = pool.IssueID();
                    pool.SetEdgeID(id, EdgeIDs[i]);
                }

                pool.MarkFlag(id, EdgeFlag.UVSeam);
            }
        }
    }
}
