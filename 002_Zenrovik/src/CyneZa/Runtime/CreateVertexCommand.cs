/*
 * Records a vertex creation as an undoable modeler command. Executing adds a vertex at Pos to the
 * editable mesh and keeps the returned ID, and undoing removes that same vertex by the kept ID.
 * BuildHint All requests a full rebuild after either step.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    ///   <para>Create Vertex at Position.</para>
    /// </summary>

    public class CreateVertexCommand : UMXModelerCommandBase
    {
        // Properties
        [field: SerializeField]
        public Vector3 Pos { get; set; }
        [SerializeField]
        private int newVertexID = -1;

        [field: SerializeField]
        public int NewVertexID { get; private set; }

        // Instance Constructors
        public CreateVertexCommand()
        {
        }

        public CreateVertexCommand(Vector3 inPos)
        {
            this.Pos = inPos;
        }

        // Instance Methods
        public override EdBuildHint BuildHint
        {
            get
            {
                return EdBuildHint.All;
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            newVertexID = GetEdMesh().CreateVertex(Pos);
            this.NewVertexID = newVertexID;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Uses the ID stored by OnExecute, so the field still holds -1 if undo runs before any
            // execute.
            GetEdMesh().KillVertex(this.newVertexID);
        }
    }
}
