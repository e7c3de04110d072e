/*
 * Copies a set of vertices once per offset, placing each copy at the source position plus that
 * offset and giving it the source's attributes through InheritVertex. Every vertex creation and
 * selection runs as a child command through ExecuteAndAddCommand, so each is recorded under this
 * composite.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class LinearArrayVerticesCommand : UMXCompositeCommand
    {
        [field: SerializeField]
        public int[] VertexIDs { get; set; }

        [field: SerializeField]
        public bool SelectVertices { get; set; } = true;

        [field: SerializeField]
        public List<int> ArrayVertexIDs { get; private set; } = new List<int>();

        List<Vector3> offsets = new List<Vector3>();
        Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();

        public LinearArrayVerticesCommand() { }

        /// <summary>
        /// The list passed as inFaceIDs is copied into VertexIDs and used as vertex IDs.
        /// </summary>
        public LinearArrayVerticesCommand(List<int> inFaceIDs, List<Vector3> offsets, bool bInSelectVertices = true)
        {
            this.VertexIDs = inFaceIDs.ToArray();
            this.SelectVertices = bInSelectVertices;

            this.offsets = offsets;
        }

        protected override void ExecuteCommandsImpl()
        {
            foreach (var offset in this.offsets)
            {
                // Cleared per offset so each offset makes fresh copies; within one offset a
                // repeated vertex ID reuses its copy, and that copy is listed again in
                // ArrayVertexIDs.
                this.arrayVertexIDDictionary.Clear();

                foreach (var VertexID in VertexIDs)
                {
                    var arrayVertexID = this.ArrayVertex(VertexID, offset);

                    ArrayVertexIDs.Add(arrayVertexID);
                }

                // ArrayVertexIDs is never cleared, so each selection covers the copies from this
                // offset and all earlier ones.
                if (SelectVertices)
                {
                    var selectionIDs = new RenderableElemIDs(this.ArrayVertexIDs);

                    var selectionCommand = new ElemSelectionCommand(selectionIDs)
                    {
                        ModelerMesh = GetModeler()
                    };

                    ExecuteAndAddCommand(selectionCommand);
                }
            }
        }

        private int ArrayVertex(int vertexID, Vector3 offset)
        {
            if (!arrayVertexIDDictionary.TryGetValue(vertexID, out var arrayFaceID))
            {
                var vHelper = new EdVertexHelper(GetEdMesh(), vertexID);

                var createVertexCommand = new CreateVertexCommand()
                {
                    ModelerMesh = GetModeler(),
                    Pos = vHelper.Pos + offset
                };

                ExecuteAndAddCommand(createVertexCommand);

                arrayFaceID = createVertexCommand.NewVertexID;

                var arrayVHelper = new EdVertexHelper(GetEdMesh(), arrayFaceID);
                arrayVHelper.InheritVertex(vHelper);

                arrayVertexIDDictionary.Add(vertexID, arrayFaceID);

            }

            return arrayFaceID;
        }
    }
}
