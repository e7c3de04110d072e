/*
 * A composite command that makes offset copies of a set of edges, with one full copy per offset
 * vector. For each offset, both endpoints of every edge are copied at position plus offset,
 * inheriting the source vertex's data, and then joined by a new edge. Every child command is
 * executed and recorded. The new edge IDs build up in ArrayEdgeIDs and can be selected after each
 * pass.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class LinearArrayEdgesCommand : UMXCompositeCommand
    {
        [field: SerializeField] public int[] EdgeIDs { get; set; }
        [field: SerializeField] public bool SelectEdges { get; set; } = true;
        [field: SerializeField] public List<int> ArrayEdgeIDs { get; private set; } = new List<int>();

        /// <summary>
        /// Not serialized and set only by the constructor with parameters. The parameterless
        /// constructor leaves it empty, so execution then creates nothing.
        /// </summary>
        private List<Vector3> offsets = new List<Vector3>();
        private Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();

        public LinearArrayEdgesCommand() : base() { }

        public LinearArrayEdgesCommand(List<int> inFaceIDs, List<Vector3> offsets, bool bInSelectEdges = true)
        {
            EdgeIDs = inFaceIDs.ToArray();
            SelectEdges = bInSelectEdges;
            this.offsets = offsets;
        }

        protected override void ExecuteCommandsImpl()
        {
            for (int i = 0; i < offsets.Count; i++)
            {
                // Cleared for each offset so every pass makes its own vertices, while edges within
                // a pass share them. For example, edges A-B and B-C with two offsets produce 6
                // vertices and 4 edges.
                arrayVertexIDDictionary.Clear();
                foreach (var edgeID in EdgeIDs)
                {
                    var edgeHelper = new EdEdgeHelper(GetEdMesh(), edgeID);
                    var edgeVertexIDs = new List<int>();
                    foreach (var vertexID in new int[] { edgeHelper.V0ID, edgeHelper.V1ID })
                    {
                        int arrayedVertexID = ArrayVertex(vertexID, offsets[i]);
                        edgeVertexIDs.Add(arrayedVertexID);
                    }
                    CreateEdgeCommand arrayedEdgeCommand = new CreateEdgeCommand(edgeVertexIDs[0], edgeVertexIDs[1], -1)
                    {
                        ModelerMesh = GetModeler(),
                    };
                    ExecuteAndAddCommand(arrayedEdgeCommand);
                    int arrayedEdgeID = arrayedEdgeCommand.NewEdgeID;
                    ArrayEdgeIDs.Add(arrayedEdgeID);
                }

                // The selection uses every copy made so far, so after the last pass all copied
                // edges are selected.
                if (SelectEdges)
                {
                    RenderableElemIDs linearArrayedEdgeElemIDs = new RenderableElemIDs(null, ArrayEdgeIDs);
                    ExecuteAndAddCommand(new ElemSelectionCommand(linearArrayedEdgeElemIDs)
                    {
                        ModelerMesh = GetModeler()
                    });
                }
            }
        }

        private int ArrayVertex(int vertexID, Vector3 offset)
        {
            int arrayedVertexID;

            // The dictionary ensures each source vertex is copied only once in each pass.
            if (!arrayVertexIDDictionary.TryGetValue(vertexID, out arrayedVertexID))
            {
                var vertexHelper = new EdVertexHelper(GetEdMesh(), vertexID);
                var arrayedVertexCommand = new CreateVertexCommand()
                {
                    ModelerMesh = GetModeler(),
                    Pos = vertexHelper.Pos + offset,
                };
                ExecuteAndAddCommand(arrayedVertexCommand);
                arrayedVertexID = arrayedVertexCommand.NewVertexID;

                var arrayedVertexHelper = new EdVertexHelper(GetEdMesh(), arrayedVertexID);
                // The vertex data is inherited after the vertex is created, because the new ID is
                // only known after execution.
                arrayedVertexHelper.InheritVertex(vertexHelper);
                arrayVertexIDDictionary.Add(vertexID, arrayedVertexID);
            }
            return arrayedVertexID;
        }
    }
}
