/*
 * Detaches a set of faces into new geometry that shares no vertices or UVs with the rest of the
 * mesh, as a shelf-driven command. InitailizeShelf has to run first: it snapshots each face's loop
 * vertices, UVs, holes and per-vertex position, color and bone weight into the dictionaries below.
 * KillElement then removes the original faces from the shelf and the BVH. CreateElement rebuilds
 * every recorded vertex and UV as a new element, maps old IDs to new ones, and recreates each face
 * and its holes from the snapshot. Assign decides whether that snapshot is still valid for the
 * requested face set.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    public class DetachCommand : EdMeshShelfCommand,IEdMeshShelfExecutor
    {
        [field: SerializeField] public int[] FaceIDs { get; set; }
        /// <summary>
        /// For each original face: its vertex IDs in loop order, and the matching UV IDs. The UV
        /// list stays empty when the face has no unwrap flag.
        /// </summary>
        public Dictionary<int, (List<int>,List<int>)> FaceLoopVertexUVIDs { get; set; } = new Dictionary<int, (List<int>, List<int>)>();
        /// <summary>
        /// Only faces that have holes get an entry here, with one vertex/UV list pair per hole, in
        /// the order FaceHoleInFaceIter yields them.
        /// </summary>
        public Dictionary<int, List< (List<int>, List<int>) >> FaceHoleLoopVertexIDs { get; set; } = new Dictionary<int, List< (List<int>, List<int>) >>();
        
        /// <summary>
        /// Maps each original vertex ID to the vertex CreateElement made for it. Faces and UVs are
        /// re-pointed through this map.
        /// </summary>
        public Dictionary<int, int> VertexRemakeMatch = new Dictionary<int, int>();
        public Dictionary<int, Vector3> VertexPositions = new Dictionary<int, Vector3>();
        public Dictionary<int,Color> VertexColors = new Dictionary<int, Color>();
        public Dictionary<int,BoneWeight> VertexBoneWeights = new Dictionary<int, BoneWeight>();
        public Dictionary<int, int> UVRemakeMatch = new Dictionary<int, int>();
        
        /// <summary>
        /// Maps each original UV ID to the original vertex it belonged to. CreateElement uses it to
        /// bind the new UV to the matching new vertex.
        /// </summary>
        public Dictionary<int, int> UVsVertexIDs = new Dictionary<int, int>();
        public Dictionary<int, Vector2> UVCoords = new Dictionary<int, Vector2>();
        public HashSet<int> AllOriginalEdges = new HashSet<int>();
        public HashSet<int> AllOriginalVertices = new HashSet<int>();
        
        [field: SerializeField] public List<int> DetachedFaceIDs { get; set; } = new List<int>();
        [field: SerializeField] public List<int> DetachedFaceHoleIDs { get; set; } = new List<int>();

        /// <summary>
        /// Resets the shelf to its Initailize stage only when the face set really changes: no
        /// previous set, a different count, or an old ID missing from the new one. For example,
        /// {1,2,3} followed by {3,2,1} keeps the cached snapshot, while {1,2} followed by {1,4}
        /// resets it.
        /// </summary>
        public void Assign(IEnumerable<int> inFaceIDs)
        {
            if(FaceIDs ==null||inFaceIDs.Count()!=FaceIDs.Length||FaceIDs.Except(inFaceIDs).Any())
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            FaceIDs = inFaceIDs.ToArray();
        }
        
        /// <summary>
        /// The explicit interface members only forward to the protected virtual methods, so
        /// subclasses can override each stage.
        /// </summary>
        bool IEdMeshShelfExecutor.IsShelfOnly => false;

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            InitailizeShelf();
        }

        void IEdMeshShelfExecutor.KillElement()
        {
            KillElement();
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
            CreateElement();
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
            ModifyElement();
        }

        /// <summary>
        /// Every cache is cleared first, because the Add calls below and in CreateElement throw on
        /// a key that is already present.
        /// </summary>
        protected virtual void InitailizeShelf()
        {
            FaceLoopVertexUVIDs.Clear();
            FaceHoleLoopVertexIDs.Clear();
            VertexRemakeMatch.Clear();
            VertexPositions.Clear();
            UVsVertexIDs.Clear();
            UVCoords.Clear();
            UVRemakeMatch.Clear();
            AllOriginalEdges.Clear();
            AllOriginalVertices.Clear();
            VertexColors.Clear();
            VertexBoneWeights.Clear();
            
            foreach (int FaceID in FaceIDs)
            {
                GetShelf().BackupFace(FaceID);
                List<int> vertexIDs = new List<int>();
                List<int> uvIDs = new List<int>();
                // UVs are captured only for faces with the unwrap flag set. The face and all its
                // holes share that flag.
                bool unwrapFlag = GetShelf().GetEdMesh().FacePool.GetUnwrapFlag(FaceID);
                foreach (int LoopID in new FaceLoopIter(GetShelf().GetEdMesh(), FaceID))
                {
                    var LoopHelper = new EdLoopHelper(GetShelf().GetEdMesh(), LoopID);
                    AllOriginalEdges.Add(LoopHelper.EdgeID);
                    AllOriginalVertices.Add(LoopHelper.VertexID);
                    vertexIDs.Add(LoopHelper.VertexID);
                    if (unwrapFlag)
                    {
                        uvIDs.Add(LoopHelper.UVID);
                        // A UV shared by several loops, in this face or another selected face, is
                        // stored once. That way CreateElement makes one new UV for it and the
                        // detached faces stay connected in UV space.
                        if (!UVCoords.ContainsKey(LoopHelper.UVID))
                        {
                            UVCoords.Add(LoopHelper.UVID,LoopHelper.UV);
                            UVsVertexIDs.Add(LoopHelper.UVID,LoopHelper.VertexID);
                        }
                    }
                }

                FaceLoopVertexUVIDs.Add(FaceID, (vertexIDs,uvIDs));
                var LoopHoleInfoList = new List<(List<int>,List<int>)>();
                
                // Hole boundaries are captured the same way as the outer loop, and their vertices
                // and edges go into the same shared sets.
                foreach (int HoleID in new FaceHoleInFaceIter(GetShelf().GetEdMesh(), FaceID))
                {
                    var vertexHoleIDs = new List<int>();
                    var uvHoleIDs = new List<int>();
                    foreach (var LoopID in new FaceHoleLoopIter(GetShelf().GetEdMesh(), HoleID))
                    {
                        var LoopHelper = new EdLoopHelper(GetShelf().GetEdMesh(), LoopID);
                        AllOriginalEdges.Add(LoopHelper.EdgeID);
                        AllOriginalVertices.Add(LoopHelper.VertexID);
                        vertexHoleIDs.Add(LoopHelper.VertexID);
                        if (unwrapFlag)
                        {
                            uvHoleIDs.Add(LoopHelper.UVID);
                            if (!UVCoords.ContainsKey(LoopHelper.UVID))
                            {
                                UVCoords.Add(LoopHelper.UVID,LoopHelper.UV);
                                UVsVertexIDs.Add(LoopHelper.UVID,LoopHelper.VertexID);
                            }
                        }
                    }
                    LoopHoleInfoList.Add((vertexHoleIDs,uvHoleIDs));
                }
                
                if(LoopHoleInfoList.Count>0)
                    FaceHoleLoopVertexIDs.Add(FaceID, LoopHoleInfoList);
            }
            
            // Each vertex shared by several selected faces is visited once here, because
            // AllOriginalVertices is a set. Colors and bone weights are stored only when the
            // vertex reports that channel as enabled.
            foreach (int OriginalVertex in AllOriginalVertices)
            {
                var vertexHelper = new EdVertexHelper(GetShelf().GetEdMesh(), OriginalVertex);
                VertexPositions.Add(OriginalVertex, vertexHelper.Pos);
                if (vertexHelper.IsBoneWeightsEnabled())
                {
                    VertexBoneWeights.Add(OriginalVertex,vertexHelper.BoneWeight);
                }
                if (vertexHelper.IsColorEnabled())
                {
                    VertexColors.Add(OriginalVertex,vertexHelper.Color);
                }
                Debug.Assert(!vertexHelper.IsSingle());
            }
        }
        
        protected virtual void KillElement()
        {
            // Removes the original faces from both the shelf and the BVH, so the spatial structure
            // never keeps IDs of faces that are gone.
            GetShelf().KillFaces(FaceIDs);
            GetEdMesh().KillFacesBVH(FaceIDs.ToList());
        }

        /// <summary>
        /// Relies on InitailizeShelf having filled the snapshot and emptied both remake maps.
        /// Running it twice without reinitializing would hit duplicate keys in
        /// VertexRemakeMatch.Add.
        /// </summary>
        protected virtual void CreateElement()
        {
            // The mesh-wide color and bone-weight switches decide whether the stored per-vertex
            // values are written to the new vertices.
            bool ColorsEnabled = GetShelf().GetEdMesh().IsColorsEnabled();
            bool BoneWeightsEnabled = GetShelf().GetEdMesh().IsBoneWeightsEnabled();
            
            EdMesh edMesh = GetShelf().GetEdMesh();
            
            foreach (var IDBundle in VertexPositions)
            {
                int createdVertexID = GetShelf().CreateVertex(IDBundle.Value);
                if (ColorsEnabled)
                {
                    edMesh.SetColor(createdVertexID,VertexColors[IDBundle.Key]);
                }

                if (BoneWeightsEnabled)
                {
                    edMesh.SetBoneWeight(createdVertexID,VertexBoneWeights[IDBundle.Key]);
                }
                VertexRemakeMatch.Add(IDBundle.Key, createdVertexID);
            }
            
            // Each new UV is attached to the new copy of its old vertex. For example, old UV 7
            // sits on old vertex 3; if vertex 3 became vertex 40, the new UV for 7 is created on
            // vertex 40.
            foreach (var UVIDCoords in UVCoords)
            {
                int createdUVID =
                    GetShelf().CreateUV(UVIDCoords.Value, VertexRemakeMatch[UVsVertexIDs[UVIDCoords.Key]]);
                UVRemakeMatch.Add(UVIDCoords.Key, createdUVID);
            }

            DetachedFaceIDs.Clear();
            // These two lists are reused and cleared for every face and hole rather than allocated
            // each time.
            var newVertexIDs = new List<int>();
            var newUVIDs = new List<int>();

            foreach (var faceLoopInfo in FaceLoopVertexUVIDs)
            {
                newVertexIDs.Clear();
                newUVIDs.Clear();
                
                foreach (var vertexID in faceLoopInfo.Value.Item1)
                {
                    newVertexIDs.Add(VertexRemakeMatch[vertexID]);
                }

                foreach (var uvID in faceLoopInfo.Value.Item2)
                {
                    newUVIDs.Add(UVRemakeMatch[uvID]);
                }

                // The face is rebuilt from the remapped IDs in the original loop order, so its
                // winding matches the original face. For a face without the unwrap flag, newUVIDs
                // is empty.
                var detachedFaceID = GetShelf().CreateFace(newVertexIDs, newUVIDs);
                DetachedFaceIDs.Add(detachedFaceID);
                
                if (FaceHoleLoopVertexIDs.TryGetValue(faceLoopInfo.Key, out var faceHoleLoopInfos))
                {
                    foreach (var holeLoopInfo in faceHoleLoopInfos)
                    {
                        newVertexIDs.Clear();
                        newUVIDs.Clear();

                        foreach (var holeVertexID in holeLoopInfo.Item1)
                        {
                            newVertexIDs.Add(VertexRemakeMatch[holeVertexID]);
                        }

                        foreach (var holeUvID in holeLoopInfo.Item2)
                        {
                            newUVIDs.Add(UVRemakeMatch[holeUvID]);
                        }
                        
                        // Holes are added to the new face through the same ID maps as the outer
                        // loop.
                        GetShelf().CreateHoleInFace(detachedFaceID,newVertexIDs,newUVIDs);
                    }
                }
            }
            // Registers the new faces in the BVH, mirroring the removal done in KillElement.
            GetEdMesh().AddFaceBVH(DetachedFaceIDs.ToList());
        }

        protected virtual void ModifyElement()
        {
        }
    }
}
