/*
 * A DetachCommand that extrudes the selected faces. InitailizeShelf sorts the original vertices
 * and edges into those fully inside the selection, which are to be removed, and those on its
 * outline. It records each outline edge and each hole-loop edge as a vertex pair, with a matching
 * UV pair. KillElement deletes the selected faces, the interior edges and the interior vertices,
 * and drops the faces from the BVH. CreateElement builds one quad per recorded pair, joining the
 * original edge to its remade copy through VertexRemakeMatch and UVRemakeMatch, then adds those
 * quads to the BVH and refits it.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ExtrudeCommand : DetachCommand
    {
        /// <summary>
        /// Original vertices whose neighboring vertices and faces all lie in the selection;
        /// KillElement removes them.
        /// </summary>
        public List<int> KillVertices = new List<int>();
        /// <summary>
        /// Non-border edges with neither endpoint in KillVertices whose faces are all selected;
        /// KillElement removes only these edges.
        /// </summary>
        public HashSet<int> KillOnlyEdges = new HashSet<int>();

        //=== create properties
        [field: SerializeField]
        public List<int> OriginalOuterEdgeVertexIDs { get; set; } = new List<int>();
        /// <summary>
        /// Parallel to OriginalOuterEdgeVertexIDs, two entries per edge, with -1 for both when the
        /// face is not unwrapped.
        /// </summary>
        public List<int> OriginalOuterEdgeUVIDs { get; set; } = new List<int>();
        public List<int> OriginalInnerLoopEdgeVertexIDs { get; set; } = new List<int>();
        public List<int> OriginalInnerLoopEdgeUVIDs { get; set; } = new List<int>();

        /// <summary>
        /// The lists are cleared before base.InitailizeShelf runs, and the loops below read
        /// AllOriginalVertices, AllOriginalEdges and FaceIDs only after that call.
        /// </summary>
        protected override void InitailizeShelf()
        {
            // edge이면서 loop 는 원래 face에 있는 edge다.
            KillVertices.Clear();
            KillOnlyEdges.Clear();

            OriginalOuterEdgeVertexIDs.Clear();
            OriginalOuterEdgeUVIDs.Clear();
            OriginalInnerLoopEdgeVertexIDs.Clear();
            OriginalInnerLoopEdgeUVIDs.Clear();

            base.InitailizeShelf();

            var vertexIDSet = new HashSet<int>();
            var faceIDset = new HashSet<int>();

            foreach (var originalVertID in AllOriginalVertices)
            {
                // A vertex is killed only when every vertex ID it collects is an original vertex,
                // it is not on a border, and every face around it is selected.
                var originalVertex = new EdVertexHelper(GetShelf().GetEdMesh(), originalVertID);
                vertexIDSet.Clear();
                faceIDset.Clear();
                originalVertex.CollectAllVertexIDs(ref vertexIDSet);
                originalVertex.CollectAllFaceIDs(ref faceIDset);


                // 외부 영역에 꼭지점이 보여지는지 체크하는 곳, 
                // face에 딸려 있는 모든 꼭지점 포함되는지? 및 border edge가 아니고 && extru된 face에 쪼그리고 있는 모두꼭 지점
                if (vertexIDSet.Intersect(AllOriginalVertices).Count() == vertexIDSet.Count
                    && !originalVertex.IsBorder()
                    && faceIDset.Intersect(FaceIDs).Count() == faceIDset.Count)
                {
                    KillVertices.Add(originalVertID);
                }
            }

            // 외부 영역을 제외하는 categorize / across / through loop(original inner loop)
            var killvertexes = new HashSet<int>(KillVertices);
            // Starts with every original edge; edges are removed when either endpoint is killed or
            // when they go into KillOnlyEdges. What remains are the edges that get side quads.
            var originedges = new HashSet<int>(AllOriginalEdges);

            foreach (var originEdgeID in AllOriginalEdges)
            {
                var originEdge = new EdEdgeHelper(GetShelf().GetEdMesh(), originEdgeID);
                if (!killvertexes.Contains(originEdge.V0ID) && !killvertexes.Contains(originEdge.V1ID))
                {
                    if (!originEdge.IsBorder())
                    {
                        originEdge.FindAllFaceIDs(out var oEdgeFaceIDSet);
                        var intersectResult = oEdgeFaceIDSet.Intersect(FaceIDs);
                        // The edge is interior to the selection when intersecting its faces with
                        // FaceIDs loses none of them.
                        if (oEdgeFaceIDSet.Count == intersectResult.Count())
                        {
                            KillOnlyEdges.Add(originEdgeID);
                            originedges.Remove(originEdgeID);
                        }
                    }
                }
                else
                {
                    originedges.Remove(originEdgeID);
                }
            }

            // vertex Remake Match
            foreach (var faceID in FaceIDs)
            {
                var edFaceHelper = new EdFaceHelper(GetShelf().GetEdMesh(), faceID);

                foreach(var loopID in new FaceLoopIter(GetShelf().GetEdMesh(), faceID, false))
                {
                    var edLoopHelper = new EdLoopHelper(GetShelf().GetEdMesh(), loopID);
                    // Only outer-loop edges still in originedges are recorded, each as the pair
                    // (previous loop vertex, loop vertex).
                    if(originedges.Contains(edLoopHelper.EdgeID))
                    {
                        OriginalOuterEdgeVertexIDs.Add(edLoopHelper.GetPrevLoopVertexID());
                        OriginalOuterEdgeVertexIDs.Add(edLoopHelper.VertexID);

                        // Both UV entries of a pair depend on the same IsUnwrapped test, so they
                        // are either both -1 or both real IDs.
                        OriginalOuterEdgeUVIDs.Add(edFaceHelper.IsUnwrapped ? edLoopHelper.GetPrevLoopUVID() : -1);
                        OriginalOuterEdgeUVIDs.Add(edFaceHelper.IsUnwrapped ? edLoopHelper.UVID : -1);
                    }
                }

                // hole loop 
                foreach(var loopID in new FaceHoleInFaceIter(GetShelf().GetEdMesh(), faceID))
                {
                    // Every hole-loop edge of a selected face is recorded, with no originedges
                    // check.
                    foreach (var holeLoopID in new FaceHoleLoopIter(GetShelf().GetEdMesh(), loopID))
                    {
                        var edLoopHelper = new EdLoopHelper(GetShelf().GetEdMesh(), holeLoopID);

                        OriginalInnerLoopEdgeVertexIDs.Add(edLoopHelper.GetPrevLoopVertexID());
                        OriginalInnerLoopEdgeVertexIDs.Add(edLoopHelper.VertexID);

                        //hole face에 대한 uv를 각각 찾아야 하므로 변경..
                        OriginalInnerLoopEdgeUVIDs.Add(edFaceHelper.IsUnwrapped ? edLoopHelper.GetPrevLoopUVID() : -1);
                        OriginalInnerLoopEdgeUVIDs.Add(edFaceHelper.IsUnwrapped ? edLoopHelper.UVID : -1);
                    }
                }
            }
        }

        protected override void KillElement()
        {
            // Faces are killed first, then the interior edges, then the interior vertices, and
            // finally the BVH entries for the same FaceIDs.
            GetShelf().KillOnlyFaces(FaceIDs);
            GetShelf().KillOnlyEdges(KillOnlyEdges);
            GetShelf().KillVertices(KillVertices);

            GetEdMesh().KillFacesBVH(FaceIDs.ToList());
        }

        protected override void CreateElement()
        {
            // base.CreateElement runs first; the lookups below read VertexRemakeMatch and
            // UVRemakeMatch for every recorded ID.
            base.CreateElement();

            var vIDs = new List<int>();
            var uvIDs = new List<int>();

            var createFaceIDs = new List<int>();

            // 외곽선 에지에 대한 페이스를 만드는 과정
            for (int i = 0; i < OriginalOuterEdgeVertexIDs.Count; i += 2)
            {
                vIDs.Clear();
                uvIDs.Clear();

                vIDs.Add(OriginalOuterEdgeVertexIDs[i]);
                vIDs.Add(OriginalOuterEdgeVertexIDs[i + 1]);
                // The quad runs along the original edge, then back along its copy. For example,
                // pair (3, 7) with matches 3→12 and 7→15 gives the face 3, 7, 15, 12.
                vIDs.Add(VertexRemakeMatch[OriginalOuterEdgeVertexIDs[i + 1]]);
                vIDs.Add(VertexRemakeMatch[OriginalOuterEdgeVertexIDs[i]]);

                // uv face check
                if (OriginalOuterEdgeUVIDs[i] != -1)
                {
                    // Only the first UV entry is checked, because entries of a pair are always
                    // written together; a -1 pair leaves uvIDs empty.
                    uvIDs.Add(OriginalOuterEdgeUVIDs[i]);
                    uvIDs.Add(OriginalOuterEdgeUVIDs[i + 1]);
                    uvIDs.Add(UVRemakeMatch[OriginalOuterEdgeUVIDs[i + 1]]);
                    uvIDs.Add(UVRemakeMatch[OriginalOuterEdgeUVIDs[i]]);
                }

                //face를 생성 
                var createFaceID = GetShelf().CreateFace(vIDs, uvIDs, -1, null, false);
                createFaceIDs.Add(createFaceID);
            }

            // through 에지에 대한 페이스를 만드는 과정
            for (int i = 0; i < OriginalInnerLoopEdgeVertexIDs.Count; i += 2)
            {
                vIDs.Clear();
                uvIDs.Clear();

                vIDs.Add(OriginalInnerLoopEdgeVertexIDs[i]);
                vIDs.Add(OriginalInnerLoopEdgeVertexIDs[i + 1]);
                vIDs.Add(VertexRemakeMatch[OriginalInnerLoopEdgeVertexIDs[i + 1]]);
                vIDs.Add(VertexRemakeMatch[OriginalInnerLoopEdgeVertexIDs[i]]);

                if (OriginalInnerLoopEdgeUVIDs[i] != -1)
                {
                    uvIDs.Add(OriginalInnerLoopEdgeUVIDs[i]);
                    uvIDs.Add(OriginalInnerLoopEdgeUVIDs[i + 1]);
                    uvIDs.Add(UVRemakeMatch[OriginalInnerLoopEdgeUVIDs[i + 1]]);
                    uvIDs.Add(UVRemakeMatch[OriginalInnerLoopEdgeUVIDs[i]]);
                }

                var createFaceID = GetShelf().CreateFace(vIDs, uvIDs, -1, null, false);
                createFaceIDs.Add(createFaceID);
            }

            // The BVH is updated with the new quads only after all of them exist, then refitted.
            GetEdMesh().AddFaceBVH(createFaceIDs);
            GetEdMesh().Refitting();
        }
    }
}
