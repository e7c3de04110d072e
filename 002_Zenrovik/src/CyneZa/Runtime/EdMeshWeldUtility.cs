/*
 * Welds vertices that lie closer together than a given distance and then rebuilds the
 * connectivity. EdMeshWeldVertex first maps each vertex in range onto the earliest surviving
 * vertex by ID, skipping vertices that share a face with that group. It then rewrites edge ends,
 * marks collapsed and duplicate edges, redirects loops and UVs, kills the mapped elements, and
 * finally rebuilds the disk and radial cycles. Edges must be rewritten before duplicates can be
 * detected, and the cycles are rebuilt only after every reference has been remapped.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class EdMeshWeldUtility
    {
        public static void EdMeshWeldEdge(EdMesh edMesh, EdMesh edMeshWedling, float distance)
        {
        }
        // Adds the vertices of every face around the vertex to adjVertices.
        private static void CollectFaceVertices(EdMesh edMesh, int vertexID, HashSet<int> adjFaces, HashSet<int> adjVertices)
        {
            // adjFaces is scratch space that is reused and cleared on each call. adjVertices is
            // not cleared here, so repeated calls build up a union of face vertices.
            adjFaces.Clear();
            EdVertexHelper edVertex = new EdVertexHelper(edMesh, vertexID);
            edVertex.CollectAllFaceIDs(ref adjFaces);
            foreach (var faceID in adjFaces)
            {
                using (var iter = new FaceVertexIter(edMesh, faceID, false).GetEnumerator())
                {
                    while (iter.MoveNext())
                    {
                        var v = iter.Current;
                        adjVertices.Add(v);
                    }
                }
            }
        }
        public static void EdMeshWeldVertex(EdMesh edMesh, float distance)
        {
            var vertexPool = edMesh.VertexPool;
            var edgePool = edMesh.EdgePool;
            if (vertexPool.GetAliveElemCount() == 0)
            {
                return;
            }

            // weldMap sends each removed vertex to the vertex it merges into. Each key is a higher
            // ID than its target, because candidates are only searched above the survivor.
            Dictionary<int, int> weldMap = new Dictionary<int, int>();

            HashSet<int> adjFaces = new HashSet<int>();
            HashSet<int> adjVertices = new HashSet<int>();

            for (int vertexID = 0; vertexID < vertexPool.GetArrayLastIndex(); vertexID++)
            {
                if (vertexPool.IsAlive(vertexID) && !weldMap.ContainsKey(vertexID))
                {
                    // adjVertices gathers every vertex that shares a face with the survivor or
                    // with anything already merged into it, so a candidate on one of those faces
                    // is skipped.
                    adjVertices.Clear();
                    CollectFaceVertices(edMesh, vertexID, adjFaces, adjVertices);

                    var pos = vertexPool.GetPos(vertexID);
                    for (int vertexID2 = vertexID + 1; vertexID2 < vertexPool.GetArrayLastIndex(); vertexID2++)
                    {
                        if (vertexPool.IsAlive(vertexID2) && !adjVertices.Contains(vertexID2) && !weldMap.ContainsKey(vertexID2))
                        {
                            // Distance is measured to the survivor's position, not to the vertices
                            // already merged, so a chain of points is not merged transitively.
                            // Example: with distance 1, points at x=0, 0.8 and 1.6 weld the second
                            // into the first and leave the third alone.
                            if (Vector3.Distance(pos, vertexPool.GetPos(vertexID2)) < distance)
                            {
                                weldMap.Add(vertexID2, vertexID);
                                CollectFaceVertices(edMesh, vertexID2, adjFaces, adjVertices);
                                continue;
                            }
                        }
                    }
                }
            }

            // weldMapEdge lists the edges to remove: -1 for an edge whose two ends weld into one
            // vertex, otherwise the lower-ID edge that it duplicates.
            Dictionary<int, int> weldMapEdge = new Dictionary<int, int>();
            using (var iter = new EdgeIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var edgeID = iter.Current;
                    EdEdgeHelper edEdge = new EdEdgeHelper(edMesh, edgeID);
                    int v0 = edEdge.V0ID;
                    int v1 = edEdge.V1ID;
                    if (weldMap.ContainsKey(edEdge.V0ID))
                    {
                        v0 = weldMap[edEdge.V0ID];
                    }
                    if (weldMap.ContainsKey(edEdge.V1ID))
                    {
                        v1 = weldMap[edEdge.V1ID];
                    }

                    // An edge that collapses to a point is flagged for removal, and its ends are
                    // left unchanged.
                    if (v1 == v0)
                    {
                        weldMapEdge.Add(edgeID, -1);
                        continue;
                    }
                    edEdge.V0ID = v0;
                    edEdge.V1ID = v1;
                }
            }

            // With the ends remapped, later edges that IsEqualEdge reports equal to this edge are
            // mapped onto it.
            for (int edgeID = 0; edgeID < edgePool.GetArrayLastIndex(); edgeID++)
            {
                if (edgePool.IsAlive(edgeID) && !weldMapEdge.ContainsKey(edgeID))
                {
                    EdEdgeHelper edEdge = new EdEdgeHelper(edMesh, edgeID);

                    for (int edgeID2 = edgeID + 1; edgeID2 < edgePool.GetArrayLastIndex(); edgeID2++)
                    {
                        if (edgePool.IsAlive(edgeID2))
                        {
                            EdEdgeHelper edEdge2 = new EdEdgeHelper(edMesh, edgeID2);
                            if (edEdge2.IsEqualEdge(edEdge))
                            {
                                weldMapEdge.Add(edgeID2, edgeID);
                            }
                        }
                    }
                }
            }

            // Loops are pointed at the surviving vertices and edges. A loop that sat on a
            // collapsed edge gets -1 as its edge.
            using (var iter = new LoopIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var loopID = iter.Current;
                    EdLoopHelper edLoop = new EdLoopHelper(edMesh, loopID);
                    if (weldMap.ContainsKey(edLoop.VertexID))
                    {
                        edLoop.VertexID = weldMap[edLoop.VertexID];
                    }
                    if (weldMapEdge.ContainsKey(edLoop.EdgeID))
                    {
                        edLoop.EdgeID = weldMapEdge[edLoop.EdgeID];
                    }
                }
            }

            // A vertex's stored edge may be one that is about to be killed, so every vertex's edge
            // link is cleared before the cycles are rebuilt.
            using (var iter = new VertexIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var vertexID = iter.Current;
                    EdVertexHelper edVertex = new EdVertexHelper(edMesh, vertexID);
                    edVertex.EdgeID = -1;
                }
            }

            // UVs also store a vertex, so they are remapped the same way loops are.
            using (var iter = new UVIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var uvID = iter.Current;
                    EdUVHelper edUV = new EdUVHelper(edMesh, uvID);
                    if (weldMap.ContainsKey(edUV.VertexID))
                    {
                        edUV.VertexID = weldMap[edUV.VertexID];
                    }
                }
            }

            // Merged vertices and removed edges are killed only after all remapping is done.
            // Killed vertices also have their position zeroed.
            foreach (var weldKeyPair in weldMap)
            {
                vertexPool.Kill(weldKeyPair.Key);
                vertexPool.SetPos(weldKeyPair.Key, Vector3.zero);
            }

            foreach (var weldKeyPair in weldMapEdge)
            {
                edgePool.Kill(weldKeyPair.Key);
            }

            // Disk cycles are rebuilt for each surviving edge first. Radial cycles are then
            // rebuilt for each loop on the loop's remapped edge.
            using (var iter = new EdgeIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var edgeID = iter.Current;
                    var edEdge = new EdEdgeHelper(edMesh, edgeID);
                    edEdge.BuildDiskCycle();
                }
            }
            using (var iter = new LoopIter(edMesh).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var loopID = iter.Current;
                    var edLoop = new EdLoopHelper(edMesh, loopID);
                    edLoop.BuildRadialCycle(edLoop.EdgeID);
                }
            }
        }
    }
}
