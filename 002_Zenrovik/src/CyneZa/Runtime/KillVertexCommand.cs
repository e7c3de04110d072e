/*
 * Removes one vertex from the edit mesh. If the vertex has edges, it builds a KillEdgeCommand for
 * each live edge around the vertex and runs those. Otherwise it kills the isolated vertex directly
 * and refreshes the vertex BVH. Undo reverts the recorded edge commands in reverse order.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class KillVertexCommand : UMXModelerCommandBase
    {
        public override EdBuildHint BuildHint => EdBuildHint.All;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            EdVertexHelper thisVertexHelper = new EdVertexHelper(GetEdMesh(), VertexID);

            if (thisVertexHelper.EdgeID != -1)
            {
                // The edge commands are collected only on the first execution, so a redo runs the
                // same recorded commands instead of walking the disk again.
                if (killEdgeCmdList.Count == 0)
                {
                    foreach(var eachEdge in new DiskEdgeIter(GetEdMesh(), thisVertexHelper.GetID()))
                    {
                        // Edges the disk walk reports that are no longer alive are skipped.
                        if (GetEdMesh().EdgePool.IsAlive(eachEdge))
                        {
                            killEdgeCmdList.Add(new KillEdgeCommand(eachEdge) { ModelerMesh = GetModeler() });
                        }
                    }
                }

                foreach(var eachCmd in killEdgeCmdList)
                {
                    eachCmd.Execute(commandContext);
                }
            }
            else
            {
                // This branch records no child commands, so OnUndo's loop has nothing to revert
                // for it.
                GetEdMesh().KillVertex(thisVertexHelper.GetID());
                GetEdMesh().ModifyVertexBVH();
            }
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            // Reverse order undoes the last edge kill first, so each undo sees the mesh state its
            // command left behind.
            for(int i = killEdgeCmdList.Count - 1; i >= 0; i--)
            {
                killEdgeCmdList[i].Undo(commandContext);
            }
        }

        public override bool Verify()
        {
            // Valid only while the target vertex is still alive in the vertex pool.
            return GetEdMesh().VertexPool.IsAlive(VertexID);
        }

        [SerializeField]
        List<ICommand> killEdgeCmdList = new List<ICommand>();

        [field: SerializeField]
        public int VertexID { get; set; }

        public KillVertexCommand()
        {}

        public KillVertexCommand(int inVertexID)
        {
            VertexID = inVertexID;
        }

        public override void BackupData()
        {
            // Saves the vertex's current state into the mesh backup.
            EdMeshBackup.SaveVertex(VertexID, GetEdMesh());
        }
    }
}
