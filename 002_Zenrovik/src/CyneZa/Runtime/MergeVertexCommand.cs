/*
 * Merges a list of vertices into one new vertex at a target position, acting as a shelf executor
 * in three steps. InitailizeShelf backs up every face touching the merged vertices and records
 * each face's loop vertex and UV IDs. It also groups the channel-0 UVs at the merged vertices into
 * connected sets, whose averages become the new UVs. KillElement removes the gathered edges, UVs
 * and vertices, and CreateElement builds the new vertex, its UVs, the rebuilt faces or edges, and
 * edges to the surviving neighbours. The public collections carry state between these steps, so
 * InitailizeShelf must run before the other two.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class MergeVertexCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public List<int> VertexIDList { get; set; }
        [field: SerializeField]
        public Vector3 TargetPosition { get; set; }
        [field: SerializeField]
        public int CreatedVertexID { get; private set; } = -1;

        /// <summary>
        /// Per face ID, the loop vertex IDs and the matching channel-0 UV IDs in loop order,
        /// captured before anything is killed so CreateElement can rebuild the face.
        /// </summary>
        public Dictionary<int, (List<int>, List<int>)> FaceLoopVertexUVIDs { get; set; } = new ();
        /// <summary>
        /// Both endpoints of every edge touching a merged vertex; CreateElement joins the ones that
        /// were not merged to the new vertex.
        /// </summary>
        public HashSet<int> KillOnlyEdgesAnotherVertexIDs = new ();
        public HashSet<int> KillEdges = new ();
        public HashSet<int> KillUVs = new ();
        /// <summary>
        /// Keyed by each UV group set object itself and mapped to the average of that group's
        /// coordinates.
        /// </summary>
        public Dictionary<HashSet<int>, Vector2> NewUVs { get; set; } = new ();

        public MergeVertexCommand() { }
        public MergeVertexCommand(List<int> inVertexIDList, Vector3 inPosition)
        {
            VertexIDList = inVertexIDList;
            TargetPosition = inPosition;
        }

        bool IEdMeshShelfExecutor.IsShelfOnly => false;

        /// <summary>
        /// These explicit interface members can only be reached through IEdMeshShelfExecutor, the
        /// form the base class passes to the shelf with SetExecutor. ModifyElement does nothing for
        /// a merge.
        /// </summary>
        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            this.InitailizeShelf();
        }
        void IEdMeshShelfExecutor.KillElement()
        {
            this.KillElement();
        }
        void IEdMeshShelfExecutor.CreateElement()
        {
            this.CreateElement();
        }
        void IEdMeshShelfExecutor.ModifyElement()
        {
        }

        void InitailizeShelf()
        {
            // Clearing first stops a repeated run from adding to older results, and keeps
            // FaceLoopVertexUVIDs.Add below from meeting a duplicate key.
            this.FaceLoopVertexUVIDs.Clear();
            this.NewUVs.Clear();
            this.KillUVs.Clear();
            this.KillEdges.Clear();
            this.KillOnlyEdgesAnotherVertexIDs.Clear();

            var killVertexSet = new HashSet<int>(this.VertexIDList);
            var faceSet = new HashSet<int>();
            var killOnlyEdgesSet = new HashSet<int>();
            var groupingUVFaceSetList = new List<HashSet<int>>();

            foreach (var vertexID in this.VertexIDList)
            {
                var edVertexHelper = new EdVertexHelper(this.GetShelf().GetEdMesh(), vertexID);
                edVertexHelper.CollectAllFaceIDs(ref faceSet);
                edVertexHelper.CollectAllEdgeIDs(ref killOnlyEdgesSet, true); // 합치는거에 연관된 모든 에지
                edVertexHelper.CollectAllEdgeIDs(ref this.KillEdges, false); // 합치다 미사용되는 에지
            }
            foreach(var edgeID in killOnlyEdgesSet)
            {
                var edEdgeHelper = new EdEdgeHelper(this.GetShelf().GetEdMesh(), edgeID);
                this.KillOnlyEdgesAnotherVertexIDs.Add(edEdgeHelper.V0ID);
                this.KillOnlyEdgesAnotherVertexIDs.Add(edEdgeHelper.V1ID);
            }

            var editingUVIDSet = new HashSet<int>();

            // faceSet holds each face only once, so each face is backed up and recorded a single
            // time.
            foreach (var faceID in faceSet)
            {
                this.GetShelf().BackupFace(faceID);
                List<int> vertexIDList = new ();
                List<int> uvIDList = new ();
                List<int> editingUVIDList = new ();
                bool connected = false;
                int connectedEmdingUVID = -1;

                var FaceLoopIter = new FaceLoopIter(this.GetShelf().GetEdMesh(), faceID, false);
                foreach(var loopID in FaceLoopIter)
                {
                    var edLoopHelper = new EdLoopHelper(this.GetShelf().GetEdMesh(), loopID);
                    vertexIDList.Add(edLoopHelper.VertexID);
                    uvIDList.Add(edLoopHelper.GetUVID(0));
                    if (this.GetShelf().GetEdMesh().FacePool.GetUnwrappedChannel(faceID, 0)
                        &&(edLoopHelper.GetUVID(0) != -1)) // 0번채널에 대해 wrapped되지 않을 때
                    {
                        // Loops that fail the unwrapped or UV test still record their UV ID above,
                        // and CreateElement keeps that ID unchanged.
                        if (killVertexSet.Contains(edLoopHelper.VertexID)) // 합쳐져야 할 버텍스라면
                        {
                            this.KillUVs.Add(edLoopHelper.GetUVID(0));
                            editingUVIDList.Add(edLoopHelper.GetUVID(0));
                            // A UV already seen on an earlier face links this face to that face's
                            // group, and only the last such UV is kept as the link. For example,
                            // faces A and B share UV 4 at a merged vertex: A starts a group
                            // holding 4, then B finds 4 in editingUVIDSet and adds its own UVs to
                            // A's group.
                            if (editingUVIDSet.Contains(edLoopHelper.GetUVID(0)))
                            {
                                connected = true;
                                connectedEmdingUVID = edLoopHelper.GetUVID(0);
                            }
                        }
                    }
                }

                if (!connected) // 새로운 유비군
                {
                    HashSet<int> set = new ();
                    foreach(var uvID in editingUVIDList)
                    {
                        set.Add(uvID);
                        editingUVIDSet.Add(uvID);
                    }

                    groupingUVFaceSetList.Add(set);
                }
                else // 이전의 유비군에 기여
                {
                    // Finds the first group that holds the linking UV and stops there.
                    var iter = groupingUVFaceSetList.GetEnumerator();
                    while (iter.MoveNext())
                    {
                        if(iter.Current.Contains(connectedEmdingUVID))
                        {
                            var item = iter.Current;
                            foreach (var uvID in editingUVIDList)
                            {
                                item.Add(uvID);
                                editingUVIDSet.Add(uvID);
                            }
                            break;
                        }
                    }
                }

                this.FaceLoopVertexUVIDs.Add(faceID, new (vertexIDList, uvIDList));
            }

            foreach (var uvidSet in groupingUVFaceSetList)
            {
                // A face without UVs gives an empty group, which makes no UV.
                if (uvidSet.Count == 0)
                    continue;
                // Takes the average of the group's coordinates: UV 3 at (0,0) and UV 7 at (1,0.5)
                // give (0.5,0.25).
                var newUV = Vector2.zero;
                foreach(var uvID in uvidSet)
                {
                    newUV += this.GetEdMesh().UVPool.GetUV(uvID);
                }
                newUV /= uvidSet.Count;
                this.NewUVs.Add(uvidSet, newUV);
            }
        }

        void KillElement()
        {
            // Edges, UVs and vertices are killed through the shelf. The faces around the merged
            // vertices are then passed to KillFacesBVH, and CreateElement adds BVH entries for the
            // faces it builds.
            this.GetShelf().KillOnlyEdges(this.KillEdges);
            this.GetShelf().KillUVs(this.KillUVs);
            this.GetShelf().KillVertices(this.VertexIDList);

            var faceSet = new HashSet<int>();
            foreach (var vertexID in this.VertexIDList)
            {
                var edVertexHelper = new EdVertexHelper(this.GetEdMesh(), vertexID);
                edVertexHelper.CollectAllFaceIDs(ref faceSet);
            }
            this.GetEdMesh().KillFacesBVH(faceSet.ToList());
        }

        void CreateElement()
        {
            // The new vertex is created first because the new UVs and the rebuilt faces all refer
            // to its ID.
            this.CreatedVertexID = this.GetShelf().CreateVertex(this.TargetPosition);

            Dictionary<int, int> newUVIDs = new ();
            // Maps each killed UV ID to the single new UV made for its group; a UV found in more
            // than one group keeps its first mapping.
            foreach(var uvidset in this.NewUVs)
            {
                int newUVID = this.GetShelf().CreateUV(uvidset.Value, this.CreatedVertexID);
                foreach(var uvID in uvidset.Key)
                {
                    if (!newUVIDs.ContainsKey(uvID))
                    {
                        newUVIDs.Add(uvID, newUVID);
                    }
                }
            }

            var killVertexIDs = new HashSet<int>(this.VertexIDList);
            var killUVIDs = new HashSet<int>(this.KillUVs);
            foreach (var faceLoopVertexUVIDs in this.FaceLoopVertexUVIDs)
            {
                // Each merged vertex becomes the new vertex and each killed UV becomes its group's
                // new UV, then duplicates drop out. For example, with vertices 1 and 2 merged into
                // 9, loop [1,2,5,6] becomes [9,5,6], a triangle, while [1,2,5] becomes [9,5], an
                // edge.
                var distinctVertexIDs = faceLoopVertexUVIDs.Value.Item1.ConvertAll((a) => killVertexIDs.Contains(a) ? this.CreatedVertexID : a).Distinct();
                var distinctUVIDs = faceLoopVertexUVIDs.Value.Item2.ConvertAll((a) => killUVIDs.Contains(a) ? newUVIDs[a] : a).Distinct();

                if(distinctVertexIDs.Count() > 2)
                {
                    // UVs are kept only when one distinct UV remains for each distinct vertex. For
                    // instance, loop UVs that are all -1 collapse to one ID against three
                    // vertices, so that face is built without UVs.
                    if (distinctVertexIDs.Count() == distinctUVIDs.Count())
                    {
                        var newFaceID = this.GetShelf().CreateFace(distinctVertexIDs, distinctUVIDs, -1, null);
                        this.GetEdMesh().AddFaceBVH(newFaceID);
                    }
                    else
                    {
                        var newFaceID = this.GetShelf().CreateFace(distinctVertexIDs, null, -1, null);
                        this.GetEdMesh().AddFaceBVH(newFaceID);
                    }
                }
                else if(distinctVertexIDs.Count() == 2)
                {
                    this.GetShelf().CreateEdge(distinctVertexIDs.First(), distinctVertexIDs.Last(), -1);
                }
                else
                {
                    Debug.Assert(false);
                }
            }

            // Each endpoint that was not merged gets an edge to the new vertex, so former
            // neighbours stay linked to the merged position.
            foreach(var otherID in this.KillOnlyEdgesAnotherVertexIDs)
            {
                if (!killVertexIDs.Contains(otherID)) // 다른 버텍스도 합쳐지게 돼 있다면 그냥 넘어감
                {
                    var edge = this.GetShelf().CreateEdge(otherID, this.CreatedVertexID, -1);
                }
            }
        }
    }
}
