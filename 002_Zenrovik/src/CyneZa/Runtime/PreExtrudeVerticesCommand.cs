/*
 * Composite command that duplicates the given vertices and joins each duplicate to its original
 * with a new edge, then refreshes the vertex and edge BVHs once all edges exist. BackupData saves
 * the original vertices. The parameterless constructor leaves VertexIDs null until it is assigned.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class PreExtrudeVerticesCommand : UMXCompositeCommand
    {
        [field: UnityEngine.SerializeField]
        public int[]                    VertexIDs { get; set; }
        [UnityEngine.SerializeField] public bool SelectVertices = true;
        public PreExtrudeVerticesCommand() : base()
        {

        }
        public PreExtrudeVerticesCommand(List<int> inVertexIDs, bool bInSelectVertices = true)
        {
            VertexIDs = inVertexIDs.ToArray();            
            SelectVertices      = bInSelectVertices;
        }
        protected override void ExecuteCommandsImpl()
        {
            DuplicateVerticesCommand duplicateVerticesCommand = new DuplicateVerticesCommand(
                new List<int>(VertexIDs), SelectVertices) { ModelerMesh = GetModeler() };                        
            ExecuteAndAddCommand(duplicateVerticesCommand);

            // The duplicate command fills the new-to-original mapping, so this loop must run after
            // that command executes; one edge is created per duplicated vertex.
            foreach (var kv in duplicateVerticesCommand.DictFromNewVertexIDToOriginalVertexID)
            {
                var newVertexID = kv.Key;
                var originalVertexID = kv.Value;
                var createEdgeCommand = new CreateEdgeCommand(newVertexID, originalVertexID, -1) { ModelerMesh = GetModeler() };
                ExecuteAndAddCommand(createEdgeCommand);
            }
            GetEdMesh().ModifyVertexBVH();
            GetEdMesh().ModifyEdgeBVH();
        }
        public override void BackupData()
        {
            foreach (var vID in VertexIDs)
                EdMeshBackup.SaveVertex(vID, GetEdMesh());
        }
    }
}
