/*
 * Makes transformed copies of a set of faces as a series of sub-commands. For each offset and
 * rotation pair, it creates new vertices, UVs for unwrapped faces, the faces and their holes, and
 * records the new face IDs in ArrayFaceIDs. Vertex and UV copies are cached in two dictionaries
 * cleared at the start of each copy, so elements shared in the source are shared within a copy but
 * never between copies. Only the second constructor sets offsets and rotations, so a command made
 * with the parameterless one creates nothing.
 */
using System.Collections.Generic;
using Zenrovik.CyneZa;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RadialArrayFacesCommand : UMXCompositeCommand
    {
        [field: SerializeField] public int[] FaceIDs { get; set; }
        [field: SerializeField] public bool SelectFaces { get; set; } = true;

        /// <summary>
        /// Accumulates the new face IDs of all copies in creation order.
        /// </summary>
        [field: SerializeField] public List<int> ArrayFaceIDs { get; private set; } = new List<int>();

        private List<Vector3> offsets = new List<Vector3>();
        private List<Quaternion> rotations = new List<Quaternion>();
        
        /// <summary>
        /// Maps a source vertex to its copy within the current pass; ArrayUV also reads it to find
        /// the copied vertex of a UV.
        /// </summary>
        private Dictionary<int, int> arrayVertexIDDictionary = new Dictionary<int, int>();
        private Dictionary<int, int> arrayUVIDDictionary = new Dictionary<int, int>();
        
        
        // for automatic registration
        // ReSharper disable once UnusedMember.Global
        public RadialArrayFacesCommand() : base()
        {
        }

        /// <summary>
        /// 두 번째 생성자, 코맨드 실행에 필수적인 member를 초기화하는 생성자.
        /// </summary>
        public RadialArrayFacesCommand(
            List<int> inFaceIDs, 
            List<Vector3> offsets, 
            List<Quaternion> rotations, 
            bool rotationConstraints, 
            bool bInSelectFaces = true) : base()
        {
            this.FaceIDs      = inFaceIDs.ToArray();
            this.SelectFaces  = bInSelectFaces;
            this.rotationConstraints = rotationConstraints;
            // rotations must have at least as many entries as offsets, since both are read with
            // the same index.
            this.offsets = offsets;
            this.rotations = rotations;
        }

        /// <summary>
        /// When true, copies are only moved by the offset and the rotation is ignored.
        /// </summary>
        private bool rotationConstraints = false;

        /// <summary>
        /// 실제 커맨드 내용이 작성되는 곳.
        /// FaceIDs 에 해당하는 면들을 복사한 면들을 생성.
        /// </summary>
        protected override void ExecuteCommandsImpl()
        {
            // One pass per copy, pairing offsets[index] with rotations[index].
            for (int index = 0; index < offsets.Count; index++)
            {
                var offset   = offsets[index];
                var rotation = rotations[index];

                // Cleared for each copy so that every copy gets its own vertices and UVs.
                arrayVertexIDDictionary.Clear();
                arrayUVIDDictionary.Clear();

                foreach (var inFaceID in FaceIDs)
                {
                    var vertexIDs = new List<int>();
                    //create new face
                    foreach (var vertexID in new FaceVertexIter(GetEdMesh(), inFaceID))
                    {
                        // A face's vertices are copied before its UVs, so ArrayUV finds each UV's
                        // vertex in the dictionary.
                        var newVertexID = ArrayVertex(vertexID, offset, rotation);
                        Debug.Assert(newVertexID != -1);
                        vertexIDs.Add(newVertexID);
                    }

                    CreateFaceCommand cmdCF = null;
                    // Faces with the unwrap flag also get copied UVs; other faces are built from
                    // vertices only.
                    if (GetEdMesh().FacePool.GetUnwrapFlag(inFaceID))
                    {
                        var uvIDs = new List<int>();
                        foreach (var uvID in new FaceUVIter(GetEdMesh(), inFaceID))
                        {
                            var newUVID = ArrayUV(uvID);
                            Debug.Assert(newUVID != -1);
                            uvIDs.Add(newUVID);
                        }

                        cmdCF = new CreateFaceCommand(vertexIDs, uvIDs) { ModelerMesh = GetModeler() };
                        ExecuteAndAddCommand(cmdCF);
                    }
                    else
                    {
                        cmdCF = new CreateFaceCommand(vertexIDs) { ModelerMesh = GetModeler() };
                        ExecuteAndAddCommand(cmdCF);
                    }

                    // inherit hole-face information.
                    foreach (var holeID in new FaceHoleInFaceIter(GetEdMesh(), inFaceID))
                    {
                        var holeVertexIDs = new List<int>();
                        foreach (var vertexID in new FaceHoleVertexIter(GetEdMesh(), holeID))
                        {
                            // Hole vertices use the same dictionary, so a vertex shared with the
                            // outer boundary or with another copied face is reused.
                            var newVertexID = ArrayVertex(vertexID, offset, rotation);
                            Debug.Assert(newVertexID != -1);
                            holeVertexIDs.Add(newVertexID);
                        }

                        // The hole is attached to the face just created, which is why cmdCF runs
                        // before this point.
                        var cmdCFH = new CreateFaceHoleCommand()
                        {
                            ModelerMesh = GetModeler(), FaceID = cmdCF.NewFaceID, VertexIDs = holeVertexIDs.ToArray()
                        };
                        ExecuteAndAddCommand(cmdCFH);
                    }

                    ArrayFaceIDs.Add(cmdCF.NewFaceID);
                }

                // Runs after every copy, and ArrayFaceIDs holds the faces of all copies so far, so
                // each selection command covers every copy made up to then.
                if (SelectFaces)
                {
                    var ri = new RenderableElemIDs(null,
                        null, ArrayFaceIDs, null, null);

                    var cmdSelectionFace = new ElemSelectionCommand(ri);
                    cmdSelectionFace.ModelerMesh = GetModeler();
                    ExecuteAndAddCommand(cmdSelectionFace);
                }
            }
        }


        /// <summary>
        /// face의 Vertext 복사
        /// </summary>
        private int ArrayVertex(int vertexID, Vector3 offset, Quaternion rotation)
        {
            int newVertexID;
            // Creates at most one copy of each source vertex per pass. The position is rotation *
            // Pos + offset, a rotation about the origin of the mesh's space, so Pos (1,0,0)
            // rotated 180 degrees about Y with offset (0,2,0) becomes (-1,2,0).
            if (!arrayVertexIDDictionary.TryGetValue(vertexID, out newVertexID))
            {
                EdVertexHelper srcVertex = new EdVertexHelper(GetEdMesh(), vertexID);
                CreateVertexCommand cmdCV = new CreateVertexCommand
                {
                    ModelerMesh = GetModeler(),
                    Pos = rotationConstraints ? srcVertex.Pos+offset : rotation * srcVertex.Pos + offset
                };
                ExecuteAndAddCommand(cmdCV);
                newVertexID = cmdCV.NewVertexID;
                EdVertexHelper destVertex = new EdVertexHelper(GetEdMesh(), newVertexID);
                destVertex.InheritVertex(srcVertex);
                arrayVertexIDDictionary.Add(vertexID, newVertexID);
            }
            return newVertexID;
        }

        /// <summary>
        /// face의 UV 복사
        /// </summary>
        private int ArrayUV(int uvID)
        {
            int newUVID;
            if (!arrayUVIDDictionary.TryGetValue(uvID, out newUVID))
            {
                EdUVHelper srcUV = new EdUVHelper(GetEdMesh(), uvID);
                // The UV goes on the copy of its own vertex, which must already be in
                // arrayVertexIDDictionary or the indexer throws KeyNotFoundException; the UV
                // coordinates are copied unchanged.
                CreateUVCommand cmdCU = new CreateUVCommand()
                {
                    ModelerMesh = GetModeler(),
                    VertexID = arrayVertexIDDictionary[srcUV.VertexID],
                    UVPos = srcUV.UV
                };
                ExecuteAndAddCommand(cmdCU);
                newUVID = cmdCU.NewUVID;
                arrayUVIDDictionary.Add(uvID, newUVID);
            }
            return newUVID;
        }
    }
}
