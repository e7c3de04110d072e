/*
 * Welds vertices that lie within Distance of each other and rebuilds the geometry around them
 * through shelf stages. InitailizeShelf records the faces (loop vertex and channel-0 UV ids),
 * loop-less edges, positions, UVs and UV adjacency around verticesIDs. KillElement removes those
 * edges, UVs and vertices and takes the faces out of the BVH. CreateElement clusters the vertices
 * and averages each cluster into one new vertex. It averages linked UVs per cluster into new UVs,
 * then recreates the recorded faces and edges with ids remapped, so geometry that collapses
 * becomes an edge or disappears. ModifyElement does nothing; CreateElement reads only what
 * InitailizeShelf stored.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class WeldCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public float Distance { get; set; }

        [SerializeField]
        public int[] verticesIDs;

        /// <summary>
        /// Every edge touching a welded vertex, removed in KillElement.
        /// </summary>
        HashSet<int> allRemoveEdgeIDs = new HashSet<int>();
        /// <summary>
        /// Channel-0 UV ids on loops of welded vertices in unwrapped faces; these are replaced by
        /// averaged UVs.
        /// </summary>
        HashSet<int> allRemoveUVIDs = new HashSet<int>();

        /// <summary>
        /// One entry per face touching the vertices: parallel lists of loop vertex ids and
        /// channel-0 UV ids in loop order.
        /// </summary>
        List<(List<int> faceVertex, List<int> faceUV)> faceVertexUVs = new List<(List<int>, List<int>)>();

        List<List<int>> faceHolesVertices = new List<List<int>>();
        /// <summary>
        /// Endpoint pairs of recorded edges that have no loop, recreated after welding.
        /// </summary>
        List<List<int>> edgesVertices = new List<List<int>>();
        /// <summary>
        /// Maps a welded vertex id to its group key, which is the index in verticesIDs of the
        /// vertex that seeded the group.
        /// </summary>
        Dictionary<int, int> VertexGroupID = new Dictionary<int, int>();
        /// <summary>
        /// Maps a UV id to its group; first filled with vertex group keys, then overwritten with
        /// sequential UV group numbers.
        /// </summary>
        Dictionary<int, int> UVGroupID = new Dictionary<int, int>();

        Dictionary<int, Vector3> VerticesPosition = new Dictionary<int, Vector3>();

        Dictionary<int, Vector2> UVs = new Dictionary<int, Vector2>();

        /// <summary>
        /// For each removed UV, the other removed UV ids found on its adjacent loops.
        /// </summary>
        Dictionary<int, HashSet<int>> LinkedUVIDs = new Dictionary<int, HashSet<int>>();     

        /// <summary>
        /// The vertex that owns each removed UV, taken from the first loop seen.
        /// </summary>
        Dictionary<int, int> uvVertexID = new Dictionary<int, int>();

        bool IEdMeshShelfExecutor.IsShelfOnly => false;

        /// <summary>
        /// Average position per vertex group, keyed by group key.
        /// </summary>
        public Dictionary<int, Vector3> NewVertexPositions = new Dictionary<int, Vector3>();
        public Dictionary<int, int> NewVertexIDs = new Dictionary<int, int>();
        /// <summary>
        /// Average UV per UV group, keyed by UV group number.
        /// </summary>
        public Dictionary<int, Vector2> NewUVs = new Dictionary<int, Vector2>();
        public int[] weldedVerticesIDs;
        public WeldCommand()
        {
        }

        /// <summary>
        /// The first assignment requests the Initailize stage. Later calls request KillElement when
        /// the count or membership of the ids changes, or when the distance differs by exact float
        /// comparison. Reordered ids count as unchanged, and so do multisets with the same length
        /// and members, such as {1,1,2} and {1,2,2}.
        /// </summary>
        public void Assign(IEnumerable<int> inVertexIDs, float inDistance)
        {
            if (verticesIDs == null)
            {
                GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            }
            else
            {
                if (verticesIDs.Length != inVertexIDs.Count() || inVertexIDs.Except(verticesIDs).Any() || Distance != inDistance)
                {
                    GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.KillElement);
                }
            }

            verticesIDs = inVertexIDs.ToArray();
            Distance = inDistance;
        }

        /// <summary>
        /// Changes only the distance. A stage is requested only after vertices have been assigned
        /// and the value actually differs.
        /// </summary>
        public void Assign(float inDistance)
        {
            if (verticesIDs != null)
            {
                if (Distance != inDistance)
                {
                    GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.KillElement);
                }
            }

            Distance = inDistance;
        }

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            faceVertexUVs.Clear();
            faceHolesVertices.Clear();
            edgesVertices.Clear();
            LinkedUVIDs.Clear();

            HashSet<int> allFaceIDs = new HashSet<int>();
            HashSet<int> allFaceHoleIDs = new HashSet<int>();

            allRemoveEdgeIDs.Clear();
            allRemoveUVIDs.Clear();

            foreach (int vertexID in verticesIDs)
            {
                EdVertexHelper vertex = new EdVertexHelper(GetEdMesh(), vertexID);
                vertex.CollectAllFaceIDs(ref allFaceIDs);
                vertex.CollectAllFaceHoleIDs(ref allFaceHoleIDs);
                vertex.CollectAllEdgeIDs(ref allRemoveEdgeIDs, false);
                // TryAdd keeps the first position stored for an id.
                VerticesPosition.TryAdd(vertexID, GetEdMesh().VertexPool.GetPos(vertexID));
            }

            foreach (int faceID in allFaceIDs)
            {
                List<int> faceVertexIDs = new List<int>();
                List<int> faceUVIDs = new List<int>();
                foreach (int loopID in new FaceLoopIter(GetEdMesh(), faceID))
                {
                    EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), loopID);
                    faceVertexIDs.Add(loop.VertexID);
                    faceUVIDs.Add(loop.GetUVID(0));

                    if (!VerticesPosition.ContainsKey(loop.VertexID) && verticesIDs.Contains(loop.VertexID))
                    {
                        VerticesPosition.Add(loop.VertexID, loop.VertexPos);
                    }
                    // A UV is recorded only when channel 0 of the face is unwrapped, the loop has
                    // a UV (id not -1), and the loop's vertex is being welded.
                    if (GetShelf().GetEdMesh().FacePool.GetUnwrappedChannel(faceID, 0) && loop.GetUVID(0) != -1 && verticesIDs.Contains(loop.VertexID))
                    {
                        allRemoveUVIDs.Add(loop.GetUVID(0));

                        // The first UV value and owning vertex seen for an id are kept; later
                        // loops sharing that id are ignored.
                        if (!UVs.ContainsKey(loop.GetUVID(0)))
                        {
                            UVs.Add(loop.GetUVID(0), loop.GetUV(0));
                        }

                        if (!uvVertexID.ContainsKey(loop.GetUVID(0)))
                        {
                            uvVertexID.Add(loop.GetUVID(0), loop.VertexID);
                        }
                    }
                }
                faceVertexUVs.Add((faceVertexIDs, faceUVIDs));
            }

            foreach (int uvID in allRemoveUVIDs)
            {
                EdUVHelper uvHelper = new EdUVHelper(GetEdMesh(), uvID);
                HashSet<int> adjacentLoopIDs = new HashSet<int>();
                // The ids this fills are read back as loop ids, and each loop's channel-0 UV is
                // linked only if it is also being removed.
                uvHelper.AddAllAdjacentUVIDs(ref adjacentLoopIDs);

                foreach (int adjacentLoopID in adjacentLoopIDs)
                {
                    EdLoopHelper loop = new EdLoopHelper(GetEdMesh(), adjacentLoopID);
                    if (allRemoveUVIDs.Contains(loop.GetUVID(0)))
                    {
                        if (!LinkedUVIDs.TryGetValue(uvID, out var rtn))
                        {
                            HashSet<int> temp = new HashSet<int>() { loop.GetUVID(0) };
                            LinkedUVIDs.Add(uvID, temp);
                        }
                        else
                        {
                            LinkedUVIDs[uvID].Add(loop.GetUVID(0));
                        }
                    }
                }
            }

            foreach (int faceHoleID in allFaceHoleIDs) 
            {
                List<int> hole = EdMeshIter.FaceHoleVertex(GetEdMesh(), faceHoleID).ToList();                
                faceHolesVertices.Add(hole);
            }

            foreach (int edgeID in allRemoveEdgeIDs)
            {
                EdEdgeHelper edge = new EdEdgeHelper(GetEdMesh(), edgeID);
                // Only edges without a loop are recorded; edges bounding faces come back when
                // those faces are recreated.
                if(edge.LoopID == -1)
                {
                    List<int> temp = new List<int>();
                    temp.Add(GetEdMesh().EdgePool.GetV0ID(edgeID));
                    temp.Add(GetEdMesh().EdgePool.GetV1ID(edgeID));
                    edgesVertices.Add(temp);
                }
            }
        }

        void IEdMeshShelfExecutor.KillElement()
        {
            // Edges go first, then UVs, then vertices; the faces found from these vertices then
            // leave the BVH.
            foreach (int edgeID in allRemoveEdgeIDs)
            {
                GetShelf().KillOnlyEdge(edgeID);
            }

            GetShelf().KillUVs(allRemoveUVIDs);

            foreach (int vertexID in verticesIDs)
            {
                GetShelf().KillVertex(vertexID);
            }

            HashSet<int> allFaceIDs = new HashSet<int>();

            foreach (int vertexID in verticesIDs)
            {
                EdVertexHelper vertex = new EdVertexHelper(GetEdMesh(), vertexID);
                vertex.CollectAllFaceIDs(ref allFaceIDs);
            }

            GetEdMesh().KillFacesBVH(allFaceIDs.ToList());
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
            CreateElement();
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
            
        }

        protected void CreateElement()
        {
            var Distance = this.Distance;

            UVGroupID.Clear();
            VertexGroupID.Clear();
            NewVertexPositions.Clear();
            NewUVs.Clear();

            Dictionary<int, List<int>> vertexGroups = new Dictionary<int, List<int>>();
            Dictionary<int, HashSet<int>> UVGroups = new Dictionary<int, HashSet<int>>();

            // Greedy clustering: each unchecked vertex i seeds a group with every later unchecked
            // vertex strictly closer than Distance to i itself, so grouping is not transitive. For
            // example, points at 0, 0.8 and 1.6 with Distance 1 give {0, 0.8} and {1.6}. A
            // Distance of 0 merges nothing. Add throws on a repeated vertex id, so verticesIDs
            // must hold distinct ids.
            bool[] checkVertices = new bool[verticesIDs.Length];

            for(int i = 0; i < verticesIDs.Length; i++)
            {
                if (!checkVertices[i])
                {
                    List<int> temp = new List<int>();
                    temp.Add(verticesIDs[i]);
                    for (int j = i + 1; j < verticesIDs.Length; j++)
                    {
                        if(!checkVertices[j] && Vector3.Distance(VerticesPosition[verticesIDs[i]], VerticesPosition[verticesIDs[j]]) < Distance)
                        {
                            checkVertices[i] = checkVertices[j] = true;
                            VertexGroupID.Add(verticesIDs[j], i);
                            temp.Add(verticesIDs[j]);
                        }
                    }
                    VertexGroupID.Add(verticesIDs[i], i);
                    vertexGroups.Add(i, temp);
                }
            }

            // Each removed UV joins the bucket of its owning vertex's group, using uvVertexID to
            // find that vertex.
            foreach (int uvID in allRemoveUVIDs)
            {
                int vertexID = uvVertexID[uvID];
                if (!UVGroupID.ContainsKey(uvID))
                {
                    UVGroupID.Add(uvID, VertexGroupID[vertexID]);
                }
                if (!UVGroups.TryGetValue(VertexGroupID[vertexID], out var temp))
                {
                    HashSet<int> temp2 = new HashSet<int>() { uvID };
                    UVGroups.Add(VertexGroupID[vertexID], temp2);
                }
                else
                {
                    UVGroups[VertexGroupID[vertexID]].Add(uvID);
                }
            }

            // A group's new position is its mean. For example, (0,0,0) and (0.8,0,0) give
            // (0.4,0,0); a single-vertex group keeps its position.
            foreach (var vertices in vertexGroups)
            {
                List<int> groupVertexIDs = vertices.Value;
                Vector3 newPos = Vector3.zero;
                foreach (var item in groupVertexIDs)
                {
                    newPos += VerticesPosition[item];
                }

                newPos /= groupVertexIDs.Count;

                NewVertexPositions.Add(vertices.Key, newPos);
            }

            int uvIDGroup = 0;
            Dictionary<int, HashSet<int>> sortedUVGroups = new Dictionary<int, HashSet<int>>();
            Dictionary<int, int> newIndexpackage = new Dictionary<int, int>();

            // uvGroup.Key is a vertex group key, not a vertex id. Inside each bucket, UVs linked
            // to seed i form one UV group, again not transitively. Groups are numbered from 0
            // across all buckets, and newIndexpackage maps each number back to its vertex group.
            foreach (var uvGroup in UVGroups)
            {
                int vertexID = uvGroup.Key;
                List<int> uvSet = uvGroup.Value.ToList();
                bool[] checkUVs = new bool[uvSet.Count];
                for(int i = 0; i < uvSet.Count; i++)
                {
                    if(!checkUVs[i])
                    {
                        HashSet<int> temp = new HashSet<int>();
                        temp.Add(uvSet[i]);
                        UVGroupID[uvSet[i]] = uvIDGroup;
                        checkUVs[i] = true;
                        for(int j = i + 1; j < uvSet.Count; j++)
                        {
                            if(!checkUVs[j] && LinkedUVIDs[uvSet[i]].Contains(uvSet[j]))
                            {
                                temp.Add(uvSet[j]);
                                checkUVs[j] = true;
                                UVGroupID[uvSet[j]] = uvIDGroup;
                            }
                        }
                        newIndexpackage.Add(uvIDGroup, vertexID);
                        sortedUVGroups.Add(uvIDGroup, temp);
                        uvIDGroup++;
                    }
                }
            }

            // Each UV group's new coordinate is the mean of its members' stored UVs.
            foreach(var uvGroup in sortedUVGroups)
            {
                var temp = uvGroup.Value;
                Vector2 newPos = Vector2.zero;
                foreach (var item in temp)
                {
                    newPos += UVs[item];
                }

                newPos /= temp.Count;

                NewUVs.Add(uvGroup.Key, newPos);
            }

            Dictionary<int, int> newVertexIDs = new Dictionary<int, int>();
            Dictionary<int, int> newUVIDs = new Dictionary<int, int>();

            foreach (var newVertexPosition in NewVertexPositions)
            {
                // Every vertex group gets a new vertex, including single-vertex groups, so every
                // welded id is replaced.
                int newVertexID = GetShelf().GetEdMesh().CreateVertex(newVertexPosition.Value);
                newVertexIDs.Add(newVertexPosition.Key, newVertexID);
            }

            foreach (var newUV in NewUVs)
            {
                int newUVID = GetShelf().GetEdMesh().CreateUV(newUV.Value);
                EdUVHelper newUVHelper = new EdUVHelper(GetEdMesh(), newUVID);
                int vertID = newIndexpackage[newUV.Key];
                // The new UV is bound to the new vertex of the vertex group it came from.
                newUVHelper.VertexID = newVertexIDs[vertID];
                newUVIDs.Add(newUV.Key, newUVID);
            }

            foreach ((var faceVertexs, var faceUVs) in faceVertexUVs)
            {
                // Welded ids are swapped for their group's new vertex and repeats removed, keeping
                // first-occurrence order. For example, quad [a,b,c,d] with a and b in one group
                // becomes triangle [n,c,d]. UV ids are remapped the same way.
                var FaceVertexsSelcetOnly = faceVertexs.Select(a => VertexGroupID.ContainsKey(a) && newVertexIDs.ContainsKey(VertexGroupID[a]) ? newVertexIDs[VertexGroupID[a]] : a).Distinct();
                var FaceUVsSelcetOnly = faceUVs.Select(a => UVGroupID.ContainsKey(a) && newUVIDs.ContainsKey(UVGroupID[a]) ? newUVIDs[UVGroupID[a]] : a).Distinct();

                // A face that collapses to two distinct vertices becomes an edge; one or zero
                // vertices drops it.
                if (FaceVertexsSelcetOnly.Count() == 2)
                {
                    GetShelf().CreateEdge(FaceVertexsSelcetOnly.First(), FaceVertexsSelcetOnly.Last());
                }
                else if (FaceVertexsSelcetOnly.Count() > 2)
                {
                    // UVs are passed only when the distinct UV count still matches the vertex
                    // count; otherwise the face is created without UVs.
                    if (FaceVertexsSelcetOnly.Count() == FaceUVsSelcetOnly.Count())
                    {
                        int faceID = GetShelf().CreateFace(FaceVertexsSelcetOnly, FaceUVsSelcetOnly, -1, null, false);
                        GetEdMesh().AddFaceBVH(faceID);
                    }
                    else
                    {
                        int faceID = GetShelf().CreateFace(FaceVertexsSelcetOnly, null);
                        GetEdMesh().AddFaceBVH(faceID);
                    }
                }
            }     

            foreach (var edgeVertexIDs in edgesVertices)
            {
                // Loose edges are recreated unless both endpoints merged into the same new vertex.
                var vertsSelectOnly = edgeVertexIDs.Select(a => VertexGroupID.ContainsKey(a) && newVertexIDs.ContainsKey(VertexGroupID[a]) ? newVertexIDs[VertexGroupID[a]] : a).Distinct();
                if (vertsSelectOnly.Count() == 2)
                    GetShelf().CreateEdge(vertsSelectOnly.First(), vertsSelectOnly.Last());
            }

            // Refers to the same array as verticesIDs rather than a copy.
            weldedVerticesIDs = verticesIDs;
        }
    }
}
