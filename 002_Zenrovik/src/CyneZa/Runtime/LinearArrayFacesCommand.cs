/*
 * Makes copies of the given faces, one set per offset, as a composite of sub-commands. For each
 * offset, every source vertex is copied once, moved by the offset and reused by all faces and
 * holes of that copy through a lookup dictionary. Each face is rebuilt with CreateFaceCommand,
 * using channel-0 UVs if the face is unwrapped, and its holes are then rebuilt on the new face.
 * The new face ids go into ArrayFaceIDs, which can optionally be selected. Every sub-command is
 * run through ExecuteAndAddCommand.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class LinearArrayFacesCommand : UMXCompositeCommand
    {
        [field: SerializeField] public int[] FaceIDs { get; set; }
        [field: SerializeField] public bool SelectFaces { get; set; } = true;
        /// <summary>
        /// Collects across all offsets and is never cleared, so 2 faces with 3 offsets end with 6
        /// ids.
        /// </summary>
        [field: SerializeField] public List<int> ArrayFaceIDs { get; private set; } = new List<int>();

        List<Vector3> offsets = new List<Vector3>();
        /// <summary>
        /// Maps each source vertex id to its copy for the current offset, so faces that share a
        /// vertex in the source also share it in the copy.
        /// </summary>
        Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();
        /// <summary>
        /// Maps each source UV id to its copy for the current offset; copies are looked up by
        /// source vertex through arrayVertexIDDictionary.
        /// </summary>
        Dictionary<int, int> arrayUVIDDictionary = new Dictionary<int, int>();
        public LinearArrayFacesCommand()
        {
        }

        public LinearArrayFacesCommand(List<int> inFaceIDs, List<Vector3> offsets, bool bInSelectFaces = true)
        {
            FaceIDs = inFaceIDs.ToArray();
            SelectFaces = bInSelectFaces;
            this.offsets = offsets;
        }
        protected override void ExecuteCommandsImpl()
        {
            foreach (Vector3 offset in offsets)
            {
                // Both maps are cleared per offset so each offset gets its own new vertices and
                // UVs.
                arrayVertexIDDictionary.Clear();
                arrayUVIDDictionary.Clear();
                foreach (int faceID in FaceIDs)
                {
                    List<int> vertexID = new List<int>();
                    foreach (var vertexId in new FaceVertexIter(GetEdMesh(), faceID, false))
                    {
                        int newVID = ArrayVertex(vertexId, offset);
                        Debug.Assert(newVID != -1);
                        vertexID.Add(newVID);
                    }

                    CreateFaceCommand faceCommand = null;
                    // The unwrap flag decides whether channel-0 UVs are copied along with the
                    // face.
                    if (GetEdMesh().FacePool.GetUnwrapFlag(faceID))
                    {
                        List<int> uvIDs = new List<int>();
                        foreach (var id in new FaceUVIter(GetEdMesh(), faceID, 0))
                        {
                            // Runs after all of this face's vertices are copied, because ArrayUV
                            // reads arrayVertexIDDictionary[uv.VertexID].
                            int newUVID = ArrayUV(id);
                            Debug.Assert(newUVID != -1);
                            uvIDs.Add(newUVID);
                        }

                        faceCommand = new CreateFaceCommand(vertexID, uvIDs) { ModelerMesh = GetModeler() };
                        ExecuteAndAddCommand(faceCommand);
                    }
                    else
                    {
                        faceCommand = new CreateFaceCommand(vertexID) { ModelerMesh = GetModeler() };
                        ExecuteAndAddCommand(faceCommand);
                    }

                    // Hole vertices go through the same map, so a hole vertex shared with another
                    // face reuses its copy; each hole is attached to the newly created face.
                    foreach (var id in new FaceHoleInFaceIter(GetEdMesh(), faceID))
                    {
                        List<int> vertexIDs = new List<int>();
                        foreach (var vertexId in new FaceHoleVertexIter(GetEdMesh(), id))
                        {
                            int newVID = ArrayVertex(vertexId, offset);
                            Debug.Assert(newVID != -1);
                            vertexIDs.Add(newVID);
                        }

                        CreateFaceHoleCommand createFaceHoleCommand =
                            new CreateFaceHoleCommand()
                            {
                                ModelerMesh = GetModeler(),
                                FaceID = faceCommand.NewFaceID,
                                VertexIDs = vertexIDs.ToArray()
                            };

                        ExecuteAndAddCommand(createFaceHoleCommand);
                    }

                    ArrayFaceIDs.Add(faceCommand.NewFaceID);
                }

                // Runs a selection after each offset with the ArrayFaceIDs gathered so far,
                // including copies from earlier offsets.
                if (SelectFaces)
                {
                    RenderableElemIDs renderableElemIDs = new RenderableElemIDs((IEnumerable<int>) null,
                        (IEnumerable<int>) null,
                        ArrayFaceIDs,
                        (IEnumerable<int>) null,
                        (IEnumerable<float>) null);
                    ElemSelectionCommand cmd = new ElemSelectionCommand(renderableElemIDs)
                        { ModelerMesh = GetModeler() };
                    ExecuteAndAddCommand(cmd);
                }
            }
        }

        /// <summary>
        /// A source vertex at (1,0,0) with offset (2,0,0) becomes a new vertex at (3,0,0);
        /// InheritVertex then receives the source vertex.
        /// </summary>
        int ArrayVertex(int vertexID, Vector3 offset)
        {
            int firstValue;
            if (!arrayVertexIDDictionary.TryGetValue(vertexID, out firstValue))
            {
                EdVertexHelper vertex = new EdVertexHelper(GetEdMesh(), vertexID);
                CreateVertexCommand createVertexCommand = new CreateVertexCommand()
                    { ModelerMesh = GetModeler(), Pos = vertex.Pos + offset };
                ExecuteAndAddCommand(createVertexCommand);

                firstValue = createVertexCommand.NewVertexID;

                EdVertexHelper v = new EdVertexHelper(GetEdMesh(), firstValue);
                v.InheritVertex(vertex);
                arrayVertexIDDictionary.Add(vertexID, firstValue);
            }

            return firstValue;
        }

        /// <summary>
        /// The copy keeps the source UV position and attaches to the copied vertex; it requires
        /// that vertex to be copied already for this offset.
        /// </summary>
        int ArrayUV(int uvID)
        {
            int firstValue;
            if (!arrayUVIDDictionary.TryGetValue(uvID, out firstValue))
            {
                EdUVHelper uv = new EdUVHelper(GetEdMesh(), uvID);
                CreateUVCommand createUVCommand = new CreateUVCommand()
                {
                    ModelerMesh = GetModeler(), VertexID = arrayVertexIDDictionary[uv.VertexID], UVPos = uv.UV
                };
                ExecuteAndAddCommand(createUVCommand);
                firstValue = createUVCommand.NewUVID;
                arrayUVIDDictionary.Add(uvID, firstValue);
            }

            return firstValue;
        }
        
    }
}
