/*
 * Duplicates a set of edges as new, separate edges with copied vertices, building the result from
 * CreateVertexCommand and CreateEdgeCommand sub-commands run through the composite. Vertices
 * shared by several source edges are copied once, so the copies keep the same connectivity among
 * themselves. The new edge IDs are collected in order and mapped back to their sources, optionally
 * selected, and the edge BVH is refreshed once at the end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class DuplicateEdgesCommand : UMXCompositeCommand
    {
        [field:SerializeField]
        public int[] EdgeIDs { get; set; }
        [field:SerializeField]
        public bool SelectEdges { get; set; } = true;
        [field:SerializeField]
        public List<int> DuplicatedEdgeIDs { get; private set; } = new List<int>();
        [field: SerializeField]
        public Dictionary<int, int> DictFromNewEdgeIDToOriginalEdgeID { get; private set; } = new Dictionary<int, int>();


        public DuplicateEdgesCommand()
        {
        }

        public DuplicateEdgesCommand(List<int> inEdgeIDs, bool bInSelectEdges = true)
        {
            this.EdgeIDs = inEdgeIDs.ToArray();
            this.SelectEdges = bInSelectEdges;
        }

        protected override void ExecuteCommandsImpl()
        {
            // Maps a source vertex ID to its copy. Example: edges (1,2) and (2,3) create three new
            // vertices, not four, and both new edges share the copy of vertex 2.
            Dictionary<int, int> tempVertView = new Dictionary<int, int>();
            foreach(var sourceEdgeID in EdgeIDs)
            {
                var sourceEdge = new EdEdgeHelper(GetEdMesh(), sourceEdgeID);

                List<int> newSourceVertexIDList = new List<int>();
                foreach(var vID in new[] { sourceEdge.V0ID, sourceEdge.V1ID })
                {
                    int foundVertID = -1;
                    if (!tempVertView.TryGetValue(vID, out foundVertID))
                    {
                        var sourceVert = new EdVertexHelper(GetEdMesh(), vID);

                        var newVertCmd = new CreateVertexCommand()
                        {
                            ModelerMesh = GetModeler(),
                            Pos = sourceVert.Pos,
                        };

                        ExecuteAndAddCommand(newVertCmd);

                        foundVertID = newVertCmd.NewVertexID;
                        var newVert = new EdVertexHelper(GetEdMesh(), foundVertID);

                        // The command is given only the position; the copy then inherits from the
                        // source vertex through InheritVertex.
                        newVert.InheritVertex(sourceVert);

                        tempVertView.Add(vID, newVertCmd.NewVertexID);
                    }

                    newSourceVertexIDList.Add(foundVertID);
                }

                var newEdgeCmd = new CreateEdgeCommand(newSourceVertexIDList[0], newSourceVertexIDList[1], -1) { ModelerMesh = GetModeler() };

                ExecuteAndAddCommand(newEdgeCmd);
                var newEdgeID = newEdgeCmd.NewEdgeID;
                // Add throws if a new edge ID repeats, so each created edge must come back with a
                // fresh ID.
                DictFromNewEdgeIDToOriginalEdgeID.Add(newEdgeID, sourceEdge.GetID());

                DuplicatedEdgeIDs.Add(newEdgeID);
            }

            if(SelectEdges)
            {
                RenderableElemIDs renderableElemIDs = new RenderableElemIDs(null,DuplicatedEdgeIDs); 
                ExecuteAndAddCommand(new ElemSelectionCommand(renderableElemIDs)
                {
                    ModelerMesh = GetModeler(),
                });
            }

            // Rebuilt once after all edges exist rather than once per edge.
            GetEdMesh().ModifyEdgeBVH();
        }
    }
}
