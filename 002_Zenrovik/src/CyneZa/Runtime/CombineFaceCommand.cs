/*
 * Merges groups of selected faces that share edges into single faces. GetCombineFaceLists splits
 * FaceIDList into edge-connected clusters. ExecuteCommandsImpl then drops each cluster's loops on
 * shared edges and chains the remaining loops into one ordered vertex ring. It removes
 * straight-through ring vertices that touch only cluster edges and builds the new face with a
 * child CreateFaceCommand. After all clusters, the smoothing group of every selected face is set
 * to 0, and the faces of each cluster whose ring chained fully are killed in one KillFacesCommand.
 * BackupData saves each selected face first.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Extensions;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class CombineFaceCommand : UMXCompositeCommand
    {
        /// <summary>
        /// Input selection. It is also passed whole to the smoothing-group reset, so faces of
        /// skipped clusters get group 0 as well.
        /// </summary>
        [field: SerializeField]
        public List<int> FaceIDList { get; set; }
        /// <summary>
        /// Rebuilt on every execution, with one entry for each cluster that produced a face.
        /// </summary>
        [field: SerializeField]
        public List<int> createdFaceIDList { get; private set; }
        /// <summary>
        /// Maps each original face ID of a combined cluster to its new face ID. Clusters are
        /// disjoint, so Add never meets a duplicate key.
        /// </summary>
        [field: SerializeField]
        public Dictionary<int, int> combineLists { get; private set; }
        public CombineFaceCommand()
        {
        }

        public CombineFaceCommand(List<int> inFaceIDList)
        {
            FaceIDList = inFaceIDList;
        }

        public override void BackupData()
        {
            // A face ID listed twice is saved twice.
            foreach (var faceID in FaceIDList)
            {
                EdMeshBackup.SaveFace(faceID, GetEdMesh());
            }
        }

        protected override void ExecuteCommandsImpl()
        {
            // Each inner list is one edge-connected cluster of selected faces.
            List<List<int>> faceLists = GetCombineFaceLists();
            createdFaceIDList = new List<int>();
            var allDeleteFaceIDs = new List<int>();
            combineLists = new Dictionary<int, int>();
            foreach (var faceIDs in faceLists)
            {
                // loopIDs gathers every loop of the cluster. edgeIDs records an edge's first
                // sighting and innerEdges its second (an edge shared by two cluster faces).
                // outerEdges receives every edge seen, shared ones included.
                HashSet<int> loopIDs = new HashSet<int>();
                HashSet<int> edgeIDs = new HashSet<int>();
                HashSet<int> innerEdges = new HashSet<int>();
                HashSet<int> outerEdges = new HashSet<int>();
                bool isMultipleEdge = false;
                foreach (var faceID in faceIDs)
                {
                    foreach (var loopID in new FaceLoopIter(GetEdMesh(), faceID))
                    {
                        loopIDs.Add(loopID);
                        int edgeID = GetEdMesh().LoopPool.GetEdgeID(loopID);
                        outerEdges.Add(edgeID);
                        if (edgeIDs.Contains(edgeID))
                        {
                            if (innerEdges.Contains(edgeID))
                            {
                                // A third sighting means more than two cluster faces meet on one
                                // edge, which cannot be merged into a single boundary.
                                isMultipleEdge = true;
                            }
                            innerEdges.Add(edgeID);
                        }
                        else
                        {
                            edgeIDs.Add(edgeID);
                        }
                    }
                }

                // The whole cluster is skipped, and its faces are neither replaced nor queued for
                // deletion.
                if (isMultipleEdge)
                {
                    string faceIDString = string.Empty;
                    foreach (var faceID in faceIDs)
                        faceIDString += string.Format("{0} ", faceID);

                    Debug.LogError($"Wrong Faces Folding.({faceIDString})");
                    continue;
                }

                //내부 Edge를 가진 Loop를 모두 제거함
                loopIDs.RemoveWhere(loopID => innerEdges.Contains(GetEdMesh().LoopPool.GetEdgeID(loopID)));
                // Nothing remains when every loop lies on a shared edge, for example a closed
                // shell of faces.
                if (loopIDs.Count == 0)
                {
                    Debug.LogError("Wrong Loop");
                    continue;
                }

                // Example: two quads sharing one edge give 8 loops; removing the two loops on the
                // shared edge leaves 6, which chain into a hexagon ring.
                List<int> vertexIDs = new List<int>();
                //첫번째 Loop의 LoopID를 뽑는다
                int loopIDCurr = loopIDs.First();
                //Vertex의 VertexID를 뽑는다.
                int vertexIDCurr = GetEdMesh().LoopPool.GetVertexID(loopIDCurr);

                //Vertex 리스트 첫 Index에 첫번쨰 Vertex를 넣는다
                loopIDs.Remove(loopIDCurr);
                vertexIDs.Add(vertexIDCurr);

                // Each step finds a remaining loop whose previous loop starts at the current
                // vertex, and that loop's own vertex becomes the next ring vertex. The counter
                // only caps the walk.
                for (int i = 0; i < 1000000 && loopIDs.Count > 0; i++)
                {
                    int loopIDNext = Primitive.InvalidID;
                    //Loop들 중 이전 Loop의 VertexID가 vertexIDCurr와 같은 Loop의 ID를 loopIDNext에 넣는다.
                    foreach (var loopID in loopIDs)
                    {
                        EdLoopHelper eachLoopHelper = new EdLoopHelper(GetEdMesh(), loopID);
                        if (eachLoopHelper.GetPrevLoopVertexID() == vertexIDCurr)
                        {
                            loopIDNext = loopID;
                            vertexIDCurr = eachLoopHelper.VertexID;
                            break;
                        }
                    }

                    // No continuation means the remaining loops do not form one connected chain
                    // from here.
                    if (loopIDNext == Primitive.InvalidID)
                    {
                        Debug.LogError("Wrong Loop");
                        break;
                    }

                    //loopIDs 에서 loopIDNext 제거
                    loopIDs.Remove(loopIDNext);

                    //Vertex의 VertexID를 vertexIDs에 넣는다.
                    vertexIDs.Add(vertexIDCurr);
                }

                // Leftover loops mean the boundary is not a single ring (for instance a cluster
                // with a hole), so the cluster is skipped without deleting its faces.
                if (loopIDs.Count > 0)
                    continue;

                // Queued before simplification and before the vertex-count check below.
                allDeleteFaceIDs.AddRange(faceIDs);

                // Removes ring vertices that lie on a straight run. After a removal, i-- revisits
                // the same index, which now holds the next vertex, with the new neighbours.
                for (int i = 0; i < vertexIDs.Count; i++)
                {
                    EdVertexHelper vertexHelper = new EdVertexHelper(GetEdMesh(), vertexIDs[i]);

                    vertexHelper.FindAllEdgeIDs(out var connectedEdgeIDs);

                    // Any edge outside this cluster keeps the vertex in the ring, so the new face
                    // still passes through vertices used by other geometry.
                    if (connectedEdgeIDs.Except(outerEdges).Count() > 0)
                        continue;

                    // Neighbour indices wrap around, so the first vertex pairs with the last.
                    int prevIndex = i - 1;
                    if (prevIndex < 0)
                        prevIndex += vertexIDs.Count;
                    int nextIndex = i + 1;
                    if (nextIndex >= vertexIDs.Count)
                        nextIndex -= vertexIDs.Count;

                    Vector3 prevPosition = GetEdMesh().VertexPool.GetPos(vertexIDs[prevIndex]);
                    Vector3 nextPosition = GetEdMesh().VertexPool.GetPos(vertexIDs[nextIndex]);

                    // A dot product of 1 between the normalized incoming and outgoing directions
                    // means no turn. For example, (0,0,0)→(1,0,0)→(2,0,0) gives (1,0,0)·(1,0,0)=1,
                    // so the middle vertex is dropped.
                    if (Comparer.IsEquivalent(Vector3.Dot((vertexHelper.Pos - prevPosition).normalized, (nextPosition - vertexHelper.Pos).normalized), 1.0f))
                    {
                        vertexIDs.RemoveAt(i);
                        i--;
                    }
                }

                // Fewer than three vertices cannot form a face.
                if (vertexIDs.Count >= 3)
                {
                    var createFaceCommand = new CreateFaceCommand(vertexIDs)
                    {
                        ModelerMesh = GetModeler()
                    };

                    // Runs as a child of this composite, so NewFaceID is available on the next
                    // line.
                    ExecuteAndAddCommand(createFaceCommand);
                    createdFaceIDList.Add(createFaceCommand.NewFaceID);

                    foreach (var faceID in faceIDs)
                    {
                        combineLists.Add(faceID, createFaceCommand.NewFaceID);
                    }
                }
            }

            // Runs before the kill below, while all selected faces still exist.
            var setSmoothingGroupCommand = new SetSmoothingGroupCommand(new RenderableElemIDs(null, null, FaceIDList), 0)
            {
                ModelerMesh = GetModeler()
            };

            ExecuteAndAddCommand(setSmoothingGroupCommand);

            // Distinct guards against a face being listed more than once.
            ExecuteAndAddCommand(new KillFacesCommand
            {
                ModelerMesh = GetModeler(),
                FaceIDs = allDeleteFaceIDs.Distinct().ToArray()
            });
        }

        /// <summary>
        /// Breadth-first search over edge adjacency restricted to the selected faces. For example,
        /// A and B sharing an edge with C apart yields [[A,B],[C]].
        /// </summary>
        private List<List<int>> GetCombineFaceLists()
        {
            List<List<int>> result = new List<List<int>>();
            HashSet<int> faceIDSet = new HashSet<int>(FaceIDList);
            // Each outer pass seeds a new cluster from an unvisited face. The counters only cap
            // iteration.
            for (int i = 0; i < 1000000 && faceIDSet.Count > 0; i++)
            {
                //완성된 Candidate를 기록하는 Hashset
                HashSet<int> resultFaces = new HashSet<int>();
                //Face들을 순회하기 위한 FIFO Queue
                Queue<int> iterQueue = new Queue<int>();

                //남아있는 Face중 제일 첫 Face 를 Queue에 넣고 비교를 수행함.
                int curFaceID = faceIDSet.First();
                iterQueue.Enqueue(curFaceID);
                //자기자신을 지움.
                faceIDSet.Remove(curFaceID);

                for (int j = 0; j < 1000000 && iterQueue.Count > 0; j++)
                {
                    int iterFaceID = iterQueue.Dequeue();
                    resultFaces.Add(iterFaceID);
                    //남아있는 Face들을 검색해서 현재 Face와 인접한 Face들을 찾아낸다.
                    faceIDSet.Remove(iterFaceID);
                    EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), iterFaceID);

                    faceHelper.GatherAllEdgesAdjacentFaceIDs(out HashSet<int> edgeAdjacentFaceIDs);

                    // Restricts the neighbours to selected faces that have not been visited yet.
                    edgeAdjacentFaceIDs.IntersectWith(faceIDSet);
                    foreach (var adjacentFaceID in edgeAdjacentFaceIDs)
                    {
                        // The Contains check is a linear scan that stops a face from being queued
                        // twice before it is dequeued.
                        if (!iterQueue.Contains(adjacentFaceID))
                        {
                            iterQueue.Enqueue(adjacentFaceID);
                        }
                    }
                }
                result.Add(new List<int>(resultFaces));
            }
            return result;
        }
    }
}
