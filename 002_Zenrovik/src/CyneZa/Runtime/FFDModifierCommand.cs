/*
 * Undoable command that resets an FFD modifier's properties while keeping enough to put them back.
 * On first execution it snapshots the properties and a clone of the cage mesh. Undo writes both
 * back into the modifier, refreshes the cage's build version and marks the modifier dirty.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal class FFDModifierCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public FFDModifier.Properties PropertiesAsExecution { get; private set; }

        [field: SerializeField]
        public EdMesh CageMeshAsExecution { get; private set; }

        [field: SerializeField]
        public EdMesh CageMeshAsUndo { get; private set; }

        [global::Zenrovik.UModeler.Models.ValidationNotNull]
        [field: SerializeField]
        public FFDModifier Modifier { get; set; }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modifier = Modifier;
            // Snapshots only on first execution; a redo keeps the original snapshot, which still
            // matches the state undo restored.
            if (!commandContext.IsRedoing)
            {
                PropertiesAsExecution = modifier.properties;
                CageMeshAsExecution = modifier.CageMesh.GetEdMesh().Clone(ScriptableObject.CreateInstance<EdMesh>(), false);
            }

            Modifier.ResetProperties();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modifier = Modifier;
            Debug.Assert(CageMeshAsExecution != null, "CageMeshAsExecution is null");
            Debug.Assert(modifier != null, "modifier is null");
            Debug.Assert(modifier.CageMesh != null, "modifier.CageMesh is null");

            modifier.properties = PropertiesAsExecution;
            // Copies the saved cage into the modifier's existing cage mesh instead of replacing
            // the reference.
            CageMeshAsExecution.Clone(modifier.CageMesh.GetEdMesh(), false);
            // Refreshes all hints, since any part of the cage may differ from what was last built.
            modifier.CageMesh.GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
            modifier.SetDirty(false, EdBuildHint.All);
        }
    }
}
