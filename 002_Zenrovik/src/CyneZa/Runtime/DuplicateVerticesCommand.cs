/*
 * Duplicates each listed vertex as a composite command. For every ID it runs a child
 * CreateVertexCommand at the original position, copies the original vertex's data onto the new one
 * with InheritVertex, and records both the new ID and the new-to-original mapping. It can then
 * select the new vertices with a child selection command. Finally it refreshes the vertex BVH so
 * the added positions are included.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class DuplicateVerticesCommand : UMXCompositeCommand
    {
        public DuplicateVerticesCommand()
        {
        }

        /// <summary>
        /// The list is copied into an array, so later changes to the caller's list have no effect,
        /// and a null list throws here.
        /// </summary>
        public DuplicateVerticesCommand(List<int> inVertexIDs, bool bInSelectVertices = true)
        {
            VertexIDs = inVertexIDs.ToArray();
            SelectVertices = bInSelectVertices;
        }

        protected override void ExecuteCommandsImpl()
        {
            foreach (var vertexID in VertexIDs)
            {
                EdVertexHelper originalVertex = new EdVertexHelper(GetEdMesh(), vertexID);
                CreateVertexCommand createVertex = new CreateVertexCommand
                {
                    ModelerMesh = GetModeler(),
                    Pos = originalVertex.Pos
                };
                ExecuteAndAddCommand(createVertex);
                // NewVertexID is only valid after the child command has run.
                int newVertexID = createVertex.NewVertexID;
                EdVertexHelper duplicatedVertex = new EdVertexHelper(GetEdMesh(), newVertexID);
                duplicatedVertex.InheritVertex(originalVertex);
                // Dictionary.Add throws if the same new ID is recorded twice.
                DictFromNewVertexIDToOriginalVertexID.Add(newVertexID, originalVertex.GetID());
                DuplicatedVertexIDs.Add(newVertexID);
            }

            if (SelectVertices)
            {
                // Only the vertex slot is filled, so the selection contains only the duplicated
                // vertices.
                RenderableElemIDs vertexIDsToSelect =
                    new RenderableElemIDs(DuplicatedVertexIDs, null, null, null, null);
                ExecuteAndAddCommand(new ElemSelectionCommand(vertexIDsToSelect) { ModelerMesh = GetModeler() });
            }

            // Runs once after all vertices are created rather than once per vertex.
            GetEdMesh().ModifyVertexBVH();
        }

        [field: UnityEngine.SerializeField]
        public int[] VertexIDs { get; set; }

        [field: UnityEngine.SerializeField]
        public List<int> DuplicatedVertexIDs { get; private set; } = new List<int>();

        [field: UnityEngine.SerializeField]
        public Dictionary<int, int> DictFromNewVertexIDToOriginalVertexID { get; private set; } =
            new Dictionary<int, int>();

        [field: UnityEngine.SerializeField]
        public bool SelectVertices { get; set; } = true;
    }
}
