/*
 * An undoable command that replaces the whole contents of the current EdMesh with a stored mesh
 * and requests a full rebuild. The constructor snapshots the incoming mesh into a new EdMesh
 * instance. On the first execution, the command also snapshots the current mesh, so Undo can copy
 * it back. Both directions copy into the live mesh object rather than swapping references.
 */
using Zenrovik.UModeler;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ReplaceEdMeshCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public EdMesh NewEdMesh { get; set; }

        [SerializeField]
        private EdMesh oldEdMesh;

        public ReplaceEdMeshCommand() { }
        public ReplaceEdMeshCommand( EdMesh inNewEdMesh )
        {
			NewEdMesh = inNewEdMesh.Clone(ScriptableObject.CreateInstance<EdMesh>(), false ) as EdMesh;
        }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // On redo, the snapshot from the first execution is kept; it already holds the state
            // from before this command.
            if ( !commandContext.IsRedoing )
            {
                oldEdMesh = GetEdMesh().Clone( ScriptableObject.CreateInstance<EdMesh>(), false ) as EdMesh;
            }
            NewEdMesh.Clone( GetEdMesh(), false );
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            oldEdMesh.Clone( GetEdMesh(), false );
        }
    }
}
