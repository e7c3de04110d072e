/*
 * Abstract base for undoable commands that edit the custom normal extra pool, with LoopIDs as the
 * keys. BackupData saves the pool entries for those loops together with the base data; undo
 * restores them and then marks each loop for a positions rebuild, in line with BuildHint.
 */
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Editor.Modelings
{
    public abstract class CustomNormalCommand : ExtraPoolCommand<EdCustomNormalPool, EdCustomNormal>
    {
        [SerializeField] 
        public int[] LoopIDs;

        protected override int[] KeyIDs => LoopIDs;

        public override EdBuildHint BuildHint => EdBuildHint.Positions;


        public override void BackupData()
        {
            base.BackupData();
            BackupExtraPoolData();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            UndoExtraPoolData();
            
            UpdateHint();
        }

        /// <summary>
        /// Flags every loop in LoopIDs on the mesh cache with the positions hint; undo calls this
        /// after restoring the pool data.
        /// </summary>
        protected void UpdateHint()
        {
            var edMeshCache = GetEdMesh().MeshCache;

            for (int i = 0; i < LoopIDs.Length; i++)
            {
                edMeshCache.MarkHintLoop(LoopIDs[i], EdLoopHint.Positions);
            }
        }
    }
}
