/*
 * Finds a shortest chain of adjacent vertices, edges or faces between two elements of an EdMesh
 * with an A*-style search. Every step costs 1 and the heuristic is a constant, so elements are
 * expanded in order of step count, as in breadth-first search. openDict and closedDict, keyed by
 * element ID, hold the frontier and the finished elements; both are cleared at the start of each
 * Run, so one instance can be run again. GetNeighbours defines adjacency per element type, with
 * EdgeChecker filtering only in vertex mode. ConstructPath follows parent links back from the
 * destination.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    // インスタンス生成時に始点、終点、探索単位を指定する
    // Vertex、Edge、Faceモードで挙動を変える
    //   vertexモードはEdgeCheckerで接続判定
    // Run()を呼び出すと探索が開始する。
    // 探索結果はGetResultPath()を呼び出して取得する
    //
    // Example
    // EdMeshPathFinder finder = new EdMeshPathFinder(edMesh, fromElemID, toElemID, EdMeshElemType.Vertex);
    // finder.Run();
    // List<int> pathList = finder.GetResultPath();
    public class EdMeshPathFinder
    {
        /// <summary>
        /// Search record for one element; parentID links back toward the start and is -1 only on
        /// the start node.
        /// </summary>
        private struct Node
        {
            public int elemID;
            public int parentID;
            public int gScore;      // 開始地点からのスコア
            public int hScore;      // ヒューリスティクススコア（終点からの概算スコア）
            public int fScore => gScore + hScore;
        }

        public delegate bool EdgeCheckerDelegate(EdEdgeHelper edge);

        private int startID      = -1;
        private int destID       = -1;
        private readonly Dictionary<int, Node> openDict   = new Dictionary<int, Node>();
        private readonly Dictionary<int, Node> closedDict = new Dictionary<int, Node>();

        private EdMeshElemType      elemType;
        private List<int>           resultPath;
        private EdMesh              edMesh;

        /// <summary>
        /// Optional filter for vertex mode; when it is null, every edge around a vertex counts as a
        /// connection.
        /// </summary>
        public EdgeCheckerDelegate  EdgeChecker;

        
        public EdMeshPathFinder(EdMesh inEdMesh, int inStartID, int inDestID, EdMeshElemType inElemType)
        {
            Debug.Assert(inElemType == EdMeshElemType.Vertex || inElemType == EdMeshElemType.Edge || inElemType == EdMeshElemType.Face);

            startID = inStartID;
            destID = inDestID;
            elemType = inElemType;
            resultPath = null;

            edMesh = inEdMesh;
        }

        public void Run()
        {
            // Cleared first so that a search which never reaches destID leaves GetResultPath
            // returning null.
            resultPath = null;

            openDict.Clear();
            closedDict.Clear();

            // startIDをopenDictに追加する
            var node               = new Node();
            node.elemID            = startID;
            node.parentID          = -1;
            node.gScore            = 0;
            node.hScore            = CalcHeuristic(startID);

            openDict.Add(startID, node);

            // openDictが空になるまで以下の操作を繰り返す
            while (openDict.Count > 0)
            {
                // Scans the whole open set on each step; since every fScore is one more than the
                // step count, this picks an element with the fewest steps.
                int bestID = PickBestCandidate();
              
                // destID is checked when picked rather than when added, so it is still in openDict
                // for ConstructPath. When startID equals destID, the path is that single element.
                if (bestID == destID)
                {
                    // 最短経路が見つかった
                    ConstructPath();
                    return;
                }

                var bestNode = openDict[bestID];

                // bestIDノードをopenDictからとり出して、Closedに移す
                // 新しい候補を取得する
                closedDict.Add(bestID, bestNode);
                openDict.Remove(bestID);

                var neigbours = GetNeighbours(bestID);
                foreach (int neighboutID in neigbours)
                {
                    // Closed elements already have their fewest steps and are skipped; an open
                    // entry is replaced only when the same element is reached in fewer steps.
                    if (closedDict.ContainsKey(neighboutID) == false)
                    {
                        var childNode         = new Node();
                        childNode.elemID      = neighboutID;
                        childNode.parentID    = bestID;
                        childNode.gScore      = bestNode.gScore + 1;
                        childNode.hScore      = CalcHeuristic(neighboutID);

                        if (openDict.TryGetValue(neighboutID, out Node iter) == true)
                        {
                            if (childNode.gScore < iter.gScore)
                            {
                                openDict.Remove(neighboutID);
                                openDict.Add(neighboutID, childNode);
                            }
                        }
                        else
                        {
                            openDict.Add(neighboutID, childNode);
                        }
                    }
                }
            }
        }

        // 2点間の評価値を計算する
        // すべての結線が1固定なので常に1を返す
        private int CalcHeuristic(int elemID)
        {
            return 1;
        }

        // OpenDictの中で、もっともFスコアが小さいIDを探す
        private int PickBestCandidate()
        {
            // The start value is above any reachable score; ties keep the first entry met while
            // enumerating, and an empty set returns -1.
            int     lowestFScore = 100000000;
            int     resultID      = -1;

            foreach (var node in openDict)
            {
                if (node.Value.fScore < lowestFScore)
                {
                    lowestFScore = node.Value.fScore;
                    resultID            = node.Key;
                }
            }

            return resultID;
        }

        // 最短経路を辿りながら要素IDを取得する
        private void ConstructPath()
        {
            resultPath       = new List<int>();

            // Walks from destID's open entry through parents in closedDict, then reverses the list
            // so it runs from startID to destID inclusive.
            if (openDict.TryGetValue(destID, out Node iter) == true)
            {
                while (iter.parentID != -1)
                {
                    resultPath.Add(iter.elemID);
                    iter = closedDict[iter.parentID];
                }

                resultPath.Add(iter.elemID);
            }

            resultPath.Reverse();
        }

        // 指定エレメントの子供を取得する
        private List<int> GetNeighbours(int id)
        {
            List<int> result = new List<int>();

            if (elemType == EdMeshElemType.Vertex)
            {
                // Each edge around the vertex contributes its other endpoint.
                foreach (int edgeID in new DiskEdgeIter(edMesh, id))
                {
                    EdEdgeHelper edge = new EdEdgeHelper(edMesh, edgeID);

                    if (EdgeChecker == null || EdgeChecker(edge) == true)
                    {
                        result.Add((edge.V0ID != id) ? edge.V0ID : edge.V1ID);
                    }
                }
            }
            else if (elemType == EdMeshElemType.Edge)
            {
                EdEdgeHelper edge = new EdEdgeHelper(edMesh, id);

                // Edge mode collects the edges sharing either endpoint, excluding the edge itself.
                foreach (int vid in new int[] { edge.V0ID, edge.V1ID })
                {
                    foreach (int edgeID in new DiskEdgeIter(edMesh, vid))
                    {
                        if (edgeID != id)
                        {
                            result.Add(edgeID);
                        }
                    }
                }
            }
            else if (elemType == EdMeshElemType.Face)
            {
                // Faceに繋がったFaceを探す
                // FaceLoopIter: Loopをたどって得たLoopIDを列挙する
                foreach (var eid in new FaceLoopIter(edMesh, id, false))
                {
                    EdLoopHelper edgeHelper = new EdLoopHelper(edMesh, eid);
                    
                    // RadialFaceIter: Edgeを中心に接続するFaceIDを列挙する
                    foreach (var faceID in new RadialFaceIter(edMesh, edgeHelper.EdgeID))
                    {
                        // srcVertexNum belongs to the face being expanded, not the search's start
                        // face, so the four-vertex rule below applies at every step.
                        int srcVertexNum = edMesh.MeshCache.GetVertexNum(edMesh, id);
                        int dstVertexNum = edMesh.MeshCache.GetVertexNum(edMesh, faceID);

                        // 四角形が起点の時
                        // 四角形以下のフェースのみ探索可に
                        // それ以外は制限なし

                        // 自分は探索しない
                        if (faceID == id)
                        {
                            continue;
                        }

                        // 始点が4vertex時、
                        // 自分の頂点数より多い頂点数のフェースは探索しない
                        if (srcVertexNum == 4 && dstVertexNum > srcVertexNum)
                        {
                            continue;
                        }

                        result.Add(faceID);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Null until a Run reaches destID.
        /// </summary>
        public List<int> GetResultPath() { return resultPath; }
    }
}
