/*
 * A composite command that removes a list of edges. It first runs a selection command that carries
 * no element IDs, then runs one KillEdgeCommand per edge, recording each child. BackupData saves
 * every listed edge before any changes are made.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillEdgesCommand : UMXCompositeCommand
    {
        [field: UnityEngine.SerializeField]
        public int[] EdgeIDs { get; set; }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void ExecuteCommandsImpl()
        {
            
			ExecuteAndAddCommand(new ElemSelectionCommand()
			{
				ModelerMesh = GetModeler()
			});

			foreach (var edgeID in EdgeIDs)
			{
				ExecuteAndAddCommand(new KillEdgeCommand()
				{
					ModelerMesh = GetModeler(),
					EdgeID = edgeID,
				});
			}
        }

        public KillEdgesCommand() : base() { }

        public KillEdgesCommand(List<int> inEdgeIDs)
        {
            // The list is copied into an array, and a null list throws.
            EdgeIDs = inEdgeIDs.ToArray();
        }

        public override void BackupData()
        {
            foreach (var edgeID in EdgeIDs)
            {
                EdMeshBackup.SaveEdge(edgeID, GetEdMesh());
            }
        }
    }
}
