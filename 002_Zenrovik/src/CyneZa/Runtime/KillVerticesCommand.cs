/*
 * Deletes a set of vertices as one composite command. It records a selection command first, then
 * one kill command for each listed vertex that is still alive.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    using Zenrovik.UModeler;

    public class KillVerticesCommand : UMXCompositeCommand
    {
        [field: SerializeField]
        public int[] VertexIDs { get; set; }

        public KillVerticesCommand()
        {

        }

        public KillVerticesCommand(List<int> inVertexIDs)
        {
            // Copies the list into an array, so later changes to the caller's list do not affect
            // the command.
            VertexIDs = inVertexIDs.ToArray();
        }

        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void ExecuteCommandsImpl()
        {
            ExecuteAndAddCommand(new ElemSelectionCommand() { ModelerMesh = GetModeler() });

            foreach (var vertexID in VertexIDs)
            {
                var vertexHelper = new EdVertexHelper(GetEdMesh(), vertexID);
                // A vertex already removed, for example by an earlier kill in this loop or by a
                // duplicate ID, is skipped rather than killed twice.
                if (vertexHelper.IsAlive)
                {
                    ExecuteAndAddCommand(new KillVertexCommand { ModelerMesh = GetModeler(), VertexID = vertexID });
                }
            }
        }

        public override void BackupData()
        {
            // Saves every listed vertex, whether alive or not, before the composite runs.
            foreach (var vertexID in VertexIDs)
            {
                EdMeshBackup.SaveVertex(vertexID, GetEdMesh());
            }
        }
    }
}
