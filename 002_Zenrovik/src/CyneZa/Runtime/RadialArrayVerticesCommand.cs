/*
 * Composite command that makes radial copies of a vertex set. For each (offset, rotation) pair it
 * creates one new vertex per source vertex, at the rotated-and-offset or just-offset position.
 * Each new vertex inherits from its source, and the new ids are appended to ArrayVertexIDs. When
 * SelectVertices is set, a selection command over the ids gathered so far follows each copy.
 * arrayVertexIDDictionary is cleared per copy, so a repeated source id within one copy reuses a
 * single new vertex.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RadialArrayVerticesCommand : UMXCompositeCommand
    {
        [field: SerializeField]
        public int[] VertexIDs { get; set; }

        [field: SerializeField]
        public bool SelectVertices { get; set; } = true;

        [field: SerializeField]
        public List<int> ArrayVertexIDs { get; private set; } = new List<int>();

        /// <summary>
        /// When true, rotation is ignored and copies are only translated by their offset.
        /// </summary>
        bool rotationConstraints = false;

        private List<Vector3> offsets = new List<Vector3>();
        private List<Quaternion> rotations = new List<Quaternion>();
        private Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();

        public RadialArrayVerticesCommand()
        {
        }

        /// <summary>
        /// offsets and rotations are kept as the caller's lists, not copied. They are read by the
        /// same index, so rotations needs at least as many entries as offsets.
        /// </summary>
        public RadialArrayVerticesCommand(List<int> inVertexIDs, List<Vector3> offsets, List<Quaternion> rotations, bool rotationConstraints, bool bInSelectVertices = true)
        {
            VertexIDs = inVertexIDs.ToArray();
            SelectVertices = bInSelectVertices;
            this.rotationConstraints = rotationConstraints;
            this.offsets = offsets;
            this.rotations = rotations;
        }


        protected override void ExecuteCommandsImpl()
        {
            for(int i = 0; i < offsets.Count; i++)
            {
                Vector3 offset = offsets[i];
                Quaternion rotation = rotations[i];

                // The cache maps source ids to copies only within the current offset, so each
                // offset gets fresh vertices.
                arrayVertexIDDictionary.Clear();

                foreach (int VertexID in VertexIDs)
                {
                    int arrayVertexID = ArrayVertex(VertexID, offset, rotation);
                    // ArrayVertexIDs is never cleared here. It grows over all copies, so the
                    // selection issued after copy k covers copies 1 through k.
                    ArrayVertexIDs.Add(arrayVertexID);
                }

                if (SelectVertices)
                {
                    RenderableElemIDs elementIDs = new RenderableElemIDs(ArrayVertexIDs, null, null, null, null);
                    ExecuteAndAddCommand(new ElemSelectionCommand(elementIDs) { ModelerMesh = GetModeler() });
                }
            }
        }

        /// <summary>
        /// Returns the copy already made for this source in the current offset, or creates one
        /// through a CreateVertexCommand and caches it.
        /// </summary>
        int ArrayVertex(int vertexID, Vector3 offset, Quaternion rotation)
        {
            if (!arrayVertexIDDictionary.TryGetValue(vertexID, out int arrayVertexID))
            {
                EdVertexHelper vertex = new EdVertexHelper(GetEdMesh(), vertexID);

                CreateVertexCommand createVertex = new CreateVertexCommand();
                createVertex.ModelerMesh = GetModeler();
                // The position is computed in the same space as Pos, with rotation about its
                // origin. For example, Pos (1,0,0) rotated 90 degrees about Y with a zero offset
                // gives (0,0,-1); with rotationConstraints it stays (1,0,0).
                createVertex.Pos = rotationConstraints ? vertex.Pos + offset : rotation * vertex.Pos + offset;
                ExecuteAndAddCommand(createVertex);
                arrayVertexID = createVertex.NewVertexID;
                EdVertexHelper newVertex = new EdVertexHelper(GetEdMesh(), arrayVertexID);
                newVertex.InheritVertex(vertex);

                arrayVertexIDDictionary.Add(vertexID, arrayVertexID);
            }
            return arrayVertexID;
        }
    }
}
