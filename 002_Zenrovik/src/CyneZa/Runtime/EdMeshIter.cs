/*
 * Static walkers over a mesh stored in ID pools of vertices, edges, loops, faces and face holes,
 * where -1 marks a missing link. Radial walks follow the radial-next ring of loops around one
 * edge. Disk walks step from edge to edge around a vertex, using the V0 or V1 disk link depending
 * on which end of the edge the vertex is. Face walks follow next or previous links from an entry
 * loop. The cyclic walks end when they come back to their starting ID, and a loop whose face or
 * hole does not match ends a face walk with a logged error.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// mesh iterator struct
    /// </summary>
    public struct EdMeshIter
    {
        /// <summary>
        /// Yields each index below the pool's last array index whose header is marked alive. Dead
        /// slots are skipped, so IDs come in ascending order with gaps.
        /// </summary>
        public static IEnumerable<int> ElemPool(EdElemPool memPool)
        {
            int currentID = 0;
            while (currentID < memPool.GetArrayLastIndex())
            {
                if (memPool.GetElemHeaderRef(currentID).alive == false)
                {
                    currentID++;
                    continue;
                }
                yield return currentID;
                currentID++;
            }
        }

        /// <summary>
        /// Collects the face of each loop in the edge's radial ring into a new list, starting at
        /// the edge's own loop. The stop test re-reads that loop on each pass, so the ring has to
        /// close on it or reach -1 for the walk to end.
        /// </summary>
        public static List<int> GetRadialFace(EdMesh edMesh, int edgeID)
        {
            List<int> retList = new List<int>();

            int walkerLoopID = edMesh.EdgePool.GetLoopID(edgeID);
            do
            {
                // An edge with no loop gives an empty list, and a broken radial chain ends the
                // walk with the faces gathered so far.
                if (walkerLoopID == -1)
                    break;

                retList.Add(edMesh.LoopPool.GetFaceID(walkerLoopID));

                walkerLoopID = edMesh.LoopPool.GetRadialNextID(walkerLoopID);
            } while (walkerLoopID != edMesh.EdgePool.GetLoopID(edgeID));
            return retList;
        }

        // Radial enum on edge
        public static IEnumerable<int> RadialFace(EdMesh edMesh, int edgeID)
        {
            // Lazy form of GetRadialFace that yields the faces one at a time. A -1 loop logs an
            // empty error and stops, and that happens at once for an edge that has no loop.
            int walkerLoopID = edMesh.EdgePool.GetLoopID(edgeID);
            do
            {
                if (walkerLoopID == -1)
                {
                    Debug.LogError("");
                    yield break;
                }
                yield return edMesh.LoopPool.GetFaceID(walkerLoopID);
                walkerLoopID = edMesh.LoopPool.GetRadialNextID(walkerLoopID);
            } while (walkerLoopID != edMesh.EdgePool.GetLoopID(edgeID));
        }

        /// <summary>
        /// Same radial walk as RadialFace, but it yields the loop IDs themselves, which gives
        /// callers access to per-loop data such as the vertex or UV.
        /// </summary>
        public static IEnumerable<int> RadialLoop(EdMesh edMesh, int edgeID)
        {
            int walkerLoopID = edMesh.EdgePool.GetLoopID(edgeID);
            do
            {
                if (walkerLoopID == -1)
                {
                    Debug.LogError("");
                    yield break;
                }
                yield return walkerLoopID;
                walkerLoopID = edMesh.LoopPool.GetRadialNextID(walkerLoopID);
            } while (walkerLoopID != edMesh.EdgePool.GetLoopID(edgeID));
        }

        /// <summary>
        /// Drains VertexLoopIter into the list. The list is appended to and not cleared, so
        /// anything already in it stays.
        /// </summary>
        public static void VertexLoopCollect(EdMesh edMesh, int vertexID, ref List<int> loopIDs)
        {
            using (var iter = new VertexLoopIter(edMesh, vertexID).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var loopID = iter.Current;
                    loopIDs.Add(loopID);
                }
            }
        }

        /// <summary>
        /// HashSet form of the same enumeration: existing contents are kept, and a loop ID that is
        /// already present is not added twice.
        /// </summary>
        public static void VertexLoopCollect(EdMesh edMesh, int vertexID, ref HashSet<int> loopIDs)
        {
            using (var iter = new VertexLoopIter(edMesh, vertexID).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var loopID = iter.Current;
                    loopIDs.Add(loopID);
                }
            }
        }

        /// <summary>
        /// Cylinder iteration while collect loop
        /// Faster because no extra memory allocate
        /// </summary>
        public static bool VertexLoopCollect(EdMesh edMesh, int vertexID, List<int> loopIDs)
        {
            // Walks the ring of edges around the vertex and, on each edge, its radial ring of
            // loops, appending only the loops whose stored vertex is this vertex. It returns true
            // on every path, and a vertex with no edge adds nothing.
            var walkerEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
            if (walkerEdgeID == -1)
            {
                return true;
            }

            int walkerLoopID = -1;
            int beginLoopID = -1;

            // beginLoopID remembers where the current edge's radial ring starts, so the walk can
            // tell when it has gone once round that edge.
            beginLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
            walkerLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
            while (true)
            {
                if (walkerLoopID != -1)
                {
                    if (edMesh.LoopPool.GetVertexID(walkerLoopID) == vertexID)
                    {
                        loopIDs.Add(walkerLoopID);
                    }
                    walkerLoopID = edMesh.LoopPool.GetRadialNextID(walkerLoopID);
                    // Back at the start of the ring means this edge is done. The walk steps to the
                    // next disk edge through the link on whichever end of the edge is this vertex.
                    if (walkerLoopID == beginLoopID)
                    {
                        if (edMesh.EdgePool.GetV0ID(walkerEdgeID) == vertexID)
                        {
                            walkerEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(walkerEdgeID);
                        }
                        else if (edMesh.EdgePool.GetV1ID(walkerEdgeID) == vertexID)
                        {
                            walkerEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(walkerEdgeID);
                        }
                        else
                        {
                            // The edge does not touch the vertex, so the disk chain is broken. The
                            // walk stops and keeps what it has collected.
                            break;
                        }
                        beginLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
                        walkerLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);

                        // Arriving at the vertex's stored edge again means the whole disk has been
                        // walked once.
                        if (walkerEdgeID == edMesh.VertexPool.GetEdgeID(vertexID))
                        {
                            break;
                        }
                    }
                }
                else
                {
                    // An edge with no loops has no radial ring, so the walk moves straight on to
                    // the next disk edge.
                    if (edMesh.EdgePool.GetV0ID(walkerEdgeID) == vertexID)
                    {
                        walkerEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(walkerEdgeID);
                    }
                    else if (edMesh.EdgePool.GetV1ID(walkerEdgeID) == vertexID)
                    {
                        walkerEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(walkerEdgeID);
                    }
                    else
                    {
                        break;
                    }
                    beginLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
                    walkerLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);

                    if (walkerEdgeID == edMesh.VertexPool.GetEdgeID(vertexID))
                    {
                        break;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Iter on vertex loop
        /// IMPORTANT : Because of Disk link traverse, Winged Model collection must successful
        /// </summary>
        public static IEnumerable<int> VertexLoop(EdMesh edMesh, int vertexID)
        {
            // Lazy form of the same disk-then-radial walk, yielding each loop around the vertex
            // whose stored vertex is this vertex. A disk link that leads to an edge not touching
            // the vertex logs the vertex ID and ends the walk.
            var currentEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
            if (currentEdgeID == -1)
            {
                yield break;
            }

            int loopID = -1;
            int currentLoopID = -1;

            // loopID holds the start of the current edge's ring. The two IDs are reset together
            // whenever the walk moves to another edge.
            loopID = currentLoopID = edMesh.EdgePool.GetLoopID(currentEdgeID);
            while (true)
            {
                if (currentLoopID != -1 && edMesh.LoopPool.GetVertexID(currentLoopID) == vertexID)
                {
                    yield return currentLoopID;
                }
                if (currentLoopID != -1)
                    currentLoopID = edMesh.LoopPool.GetRadialNextID(currentLoopID);
                // Either a -1 radial link or a return to the start of the ring finishes the
                // current edge.
                if (currentLoopID == -1 || currentLoopID == loopID)
                {
                    if (edMesh.EdgePool.GetV0ID(currentEdgeID) == vertexID)
                        currentEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(currentEdgeID);
                    else if (edMesh.EdgePool.GetV1ID(currentEdgeID) == vertexID)
                        currentEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(currentEdgeID);
                    else
                    {
                        Debug.LogError($"VertexID {vertexID}");
                        yield break;
                    }
                    loopID = currentLoopID = edMesh.EdgePool.GetLoopID(currentEdgeID);
                    if (currentEdgeID == edMesh.VertexPool.GetEdgeID(vertexID))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Receives one element ID per visit.
        /// </summary>
        public delegate void EdMeshIterFunc(int iterID);
        public static void VertexLoop(EdMesh edMesh, int vertexID, EdMeshIterFunc meshIter)
        {
            // Callback form of VertexLoop: it calls meshIter with each matching loop instead of
            // yielding, so no iterator object is created. Edge cases and the error on a broken
            // disk link match VertexLoop.
            var walkerEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
            if (walkerEdgeID == -1)
            {
                return;
            }

            int walkerLoopID = -1;
            int beginLoopID = -1;

            beginLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
            walkerLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
            while (true)
            {
                if (walkerLoopID != -1 && edMesh.LoopPool.GetVertexID(walkerLoopID) == vertexID)
                {
                    meshIter(walkerLoopID);
                }
                if (walkerLoopID != -1)
                    walkerLoopID = edMesh.LoopPool.GetRadialNextID(walkerLoopID);
                if (walkerLoopID == -1 || walkerLoopID == beginLoopID)
                {
                    if (edMesh.EdgePool.GetV0ID(walkerEdgeID) == vertexID)
                        walkerEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(walkerEdgeID);
                    else if (edMesh.EdgePool.GetV1ID(walkerEdgeID) == vertexID)
                        walkerEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(walkerEdgeID);
                    else
                    {
                        Debug.LogError($"VertexID {vertexID}");
                        return;
                    }
                    beginLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
                    walkerLoopID = edMesh.EdgePool.GetLoopID(walkerEdgeID);
                    if (walkerEdgeID == edMesh.VertexPool.GetEdgeID(vertexID))
                    {
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Iter on face loop
        /// reverseIter option reversing iter order
        /// </summary>
        public static IEnumerable<int> FaceLoop(EdMesh edMesh, int faceID, bool reverseIter = false)
        {
            // Starts at the face's entry loop and follows next links, or previous links when
            // reverseIter is set. Both directions end on the entry loop, so the entry loop is
            // yielded first either way.
            var currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
            do
            {
                var loopFaceID = edMesh.LoopPool.GetFaceID(currentLoopID);
                // A loop that names another face means the cycle has left this face. The IDs are
                // logged and the walk stops, so no loops of other faces are returned.
                if (loopFaceID != faceID)
                {
                    Debug.LogError($"Mesh has wrong element, Face {faceID}, LoopID {currentLoopID}, Wrong FaceID {loopFaceID} ");
                    break;
                }
                yield return currentLoopID;
                currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            } while (currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID));
        }

        /// <summary>
        /// Same face walk as FaceLoop, but it yields each loop's vertex ID, giving the face's
        /// corners in loop order, or in reverse order when reverseIter is set.
        /// </summary>
        public static IEnumerable<int> FaceVertex(EdMesh edMesh, int faceID, bool reverseIter = false)
        {
            var currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
            do
            {
                var loopFaceID = edMesh.LoopPool.GetFaceID(currentLoopID);
                if (loopFaceID != faceID)
                {
                    Debug.LogError("");
                    yield break;
                }
                yield return edMesh.LoopPool.GetVertexID(currentLoopID);
                currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            } while (currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID));
        }

        public static IEnumerable<int> FaceUV(EdMesh edMesh, int faceID, bool reverseIter = false)
        {
            // Only faces with the unwrap flag set are walked, and any other face yields no UV IDs.
            var isUnwrap = edMesh.FacePool.GetUnwrapFlag(faceID);
            if (!isUnwrap)
            {
                yield break;
            }

            var currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
            do
            {
                var loopFaceID = edMesh.LoopPool.GetFaceID(currentLoopID);
                if (loopFaceID != faceID)
                {
                    Debug.LogError("");
                    yield break;
                }
                yield return edMesh.LoopPool.GetUVID(currentLoopID);
                currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            } while (currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID));
        }

        /// <summary>
        /// Same as FaceVertex, but it walks a face hole's loop cycle and checks each loop's hole ID
        /// instead of its face ID.
        /// </summary>
        public static IEnumerable<int> FaceHoleVertex(EdMesh edMesh, int faceHoleID, bool reverseIter = false)
        {
            var currentLoopID = edMesh.FaceHolePool.GetEntryLoopID(faceHoleID);
            do
            {
                var loopFaceHoleID = edMesh.LoopPool.GetFaceHoleID(currentLoopID);
                if (loopFaceHoleID != faceHoleID)
                {
                    Debug.LogError("");
                    yield break;
                }
                yield return edMesh.LoopPool.GetVertexID(currentLoopID);
                currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            } while (currentLoopID != edMesh.FaceHolePool.GetEntryLoopID(faceHoleID));
        }
    }
}
