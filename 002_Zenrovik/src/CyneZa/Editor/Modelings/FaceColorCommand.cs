/*
 * Abstract base for undoable commands that edit the face colour extra pool, with FaceIDs as the
 * keys of the entries saved by BackupData and restored on undo. BuildHint requests a colours
 * rebuild, and unlike the custom normal command, undo marks no per-element hints.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.UI;
using Zenrovik.CyneZa.Runtime;


namespace Zenrovik.CyneZa.Editor.Modelings
{
    public abstract class FaceColorCommand : ExtraPoolCommand<EdFaceColorPool, EdFaceColor>
    {
        [SerializeField] 
        public int[] FaceIDs;

        protected override int[] KeyIDs => FaceIDs;

        public override EdBuildHint BuildHint => EdBuildHint.Colors;
        
        


        public override void BackupData()
        {
            base.BackupData();
            BackupExtraPoolData();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            UndoExtraPoolData();
        }
    }
}
