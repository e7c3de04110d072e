/*
 * Composite UV command that collapses a set of UVs in two steps. It first moves them all to the
 * target chosen by MergeType and then merges them, running and recording each step as a child
 * command in that order. The UV IDs are fixed when the command is built.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVCollapseCommand : UVEditorCompositeCommand
    {
        [UnityEngine.SerializeField]
        internal UVMoveToCommand.UVMoveTarget MergeType;
        
        [UnityEngine.SerializeField]
        internal int[] UVIDs;

        /// <summary>
        /// Both child commands share UVIDs; the move is run and added before the merge.
        /// </summary>
        protected override void ExecuteCommandsImpl()
        {
            var moveUVCommand = new UVMoveToCommand(GetModeler(), UVIDs, MergeType);
            ExecuteAndAddCommand(moveUVCommand);
            
            var mergeUVCommand = new MergeUVCommand(UVIDs);
            // MergeUVCommand takes no mesh in its constructor, so the mesh is set on it here.
            mergeUVCommand.ModelerMesh = GetModeler();
            ExecuteAndAddCommand(mergeUVCommand);
        }
        
        private UVCollapseCommand()
        {
            
        }
  
        /// <summary>
        /// Throws on a null mesh. A null UV list falls back to the currently selected UVs, copied
        /// into an array so later selection changes don't alter the command.
        /// </summary>
        public UVCollapseCommand(
            CyneZaEditableMesh modelerMesh, 
            List<int> inUVIDs, 
            UVMoveToCommand.UVMoveTarget inMergeType
        )
        {
            if (modelerMesh is null)
            {
                throw new ArgumentNullException(nameof(modelerMesh));
            }

            ModelerMesh = modelerMesh;
            MergeType = inMergeType;
            
            if (inUVIDs != null)
            {
                UVIDs = inUVIDs.ToArray();
            }
            else
            {
                UVIDs = GetModeler().GetSelection().GetSelectedUVIDs().ToArray();
            }
        }
    }
}
