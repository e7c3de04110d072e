/*
 * Creates an edge between two vertices as an undoable command, optionally at a reserved edge ID.
 * Undo kills the edge only if that ID was not already a live edge before execute.
 */
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class CreateEdgeCommand : UMXModelerCommandBase
    {
        [field: SerializeField]
        public int V0ID { get; set; } = -1;
        [field: SerializeField]
        public int V1ID { get; set; } = -1;
        [field: SerializeField]
        public int ReservedEdgeID { get; set; } = -1;
        [field: SerializeField]
        public int NewEdgeID { get; private set; }
        [SerializeField]
        private int newEdgeID = -1;

        [SerializeField]
        private bool bNewEdgeAliveBeforeRemoval = false;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public CreateEdgeCommand()
        {
        }

        public CreateEdgeCommand(int inV0ID, int inV1ID, int inReservedEdgeID = -1)
        {
            V0ID = inV0ID;
            V1ID = inV1ID;
            ReservedEdgeID = inReservedEdgeID;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The first execute takes the ID from ReservedEdgeID. A later execute reuses the ID
            // returned last time, so redo targets the same edge ID.
            if (newEdgeID == -1)
            {
                newEdgeID = ReservedEdgeID;
            }
            // Records whether the target ID already named a live edge, and undo kills the edge
            // only when this is false. With -1 there is no ID to test, so it counts as not alive.
            bNewEdgeAliveBeforeRemoval = newEdgeID != -1 ? GetEdMesh().EdgePool.IsAlive(newEdgeID) : false;
            newEdgeID = GetEdMesh().CreateEdge(V0ID, V1ID, newEdgeID, out _);
            NewEdgeID = newEdgeID;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            if (!bNewEdgeAliveBeforeRemoval)
            {
                Debug.Assert(GetEdMesh().EdgePool.IsAlive(newEdgeID));
                GetEdMesh().KillEdge(newEdgeID);
            }
        }

        public override void BackupData()
        {
            // Saves the two endpoint vertices that the new edge attaches to.
            EdMeshBackup.SaveVertex(V0ID, GetEdMesh());
            EdMeshBackup.SaveVertex(V1ID, GetEdMesh());
        }
    }
}
