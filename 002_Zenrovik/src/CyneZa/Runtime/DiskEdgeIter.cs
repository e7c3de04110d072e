/*
 * Walks the edges around one vertex, its disk cycle, in an EdMesh. Each edge stores a next-edge
 * link for each endpoint. Starting from the vertex's head edge, the walk follows the link on
 * whichever side the vertex is and stops on returning to the head edge. GetDiskEdges collects the
 * cycle into a list with a step cap. The instance form is a lazy enumerator that serves as its own
 * enumerable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class DiskEdgeIter : IEnumerable<int>, IEnumerator<int>
    {
        public static void GetDiskEdges(EdMesh inEdMesh, int inVertexID, List<int> edgeIDs)
        {
            int curEdgeID;
            // Not an edge ID but a cap on walk steps, so a broken cycle can't loop forever;
            // reaching it logs "Wrong Disk Edge".
            int endEdgeID = 1000; // maximum number of polygon chord is set.
            curEdgeID = inEdMesh.VertexPool.GetEdgeID(inVertexID);

            if (curEdgeID == -1)
            {
                return;
            }

            // The head edge goes in first; a vertex with no edge leaves the list untouched.
            edgeIDs.Add(curEdgeID);

            int loopCnt;
            for (loopCnt = 0; loopCnt < endEdgeID; loopCnt++)
            {
                if (inEdMesh.EdgePool.GetV0ID(curEdgeID) == inVertexID)
                {
                    curEdgeID = inEdMesh.EdgePool.GetV0DLNextEdgeID(curEdgeID);
                }
                else if (inEdMesh.EdgePool.GetV1ID(curEdgeID) == inVertexID)
                {
                    curEdgeID = inEdMesh.EdgePool.GetV1DLNextEdgeID(curEdgeID);
                }
                else
                {
                    int v0ID = inEdMesh.EdgePool.GetV0ID(curEdgeID);
                    int v1ID = inEdMesh.EdgePool.GetV1ID(curEdgeID);
                    Debug.Assert(v0ID == inVertexID || v1ID == inVertexID);
                    // An edge that touches neither end being the vertex means the cycle is broken,
                    // so the walk stops after the assertion.
                    if (v0ID != inVertexID && v1ID != inVertexID)
                    {
                        break;
                    }
                }

                // if it's head edge
                if (curEdgeID != inEdMesh.VertexPool.GetEdgeID(inVertexID))
                {
                    edgeIDs.Add(curEdgeID);
                }
                else
                {
                    break;
                }
            }

            // loopCnt equals the cap only when the loop ran out without meeting the head edge
            // again.
            if (loopCnt == endEdgeID)
            {
                Debug.LogError("Wrong Disk Edge");
            }
        }
        protected readonly EdMesh edMesh;
        protected readonly int vertexID = -1;

        protected int currentEdgeID = -1;

        public DiskEdgeIter(EdMesh inEdMesh, int inVertexID)
        {
            this.edMesh = inEdMesh;
            this.vertexID = inVertexID;
        }

        /// <summary>
        /// The first call loads the head edge and yields it; a vertex without edges yields nothing.
        /// Later calls advance one link and return false once the head edge comes round again, so
        /// each edge in the cycle is yielded once. Unlike GetDiskEdges there is no step cap.
        /// </summary>
        public bool MoveNext()
        {
            if (currentEdgeID == -1)
            {
                currentEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
                return currentEdgeID != -1;
            }

            if (edMesh.EdgePool.GetV0ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(currentEdgeID);
            }
            else if (edMesh.EdgePool.GetV1ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(currentEdgeID);
            }
            else
            {
                int v0ID = edMesh.EdgePool.GetV0ID(currentEdgeID);
                int v1ID = edMesh.EdgePool.GetV1ID(currentEdgeID);
                Debug.Assert(v0ID == vertexID || v1ID == vertexID);
                if (v0ID != vertexID && v1ID != vertexID)
                {
                    return false;
                }
            }

            return currentEdgeID != edMesh.VertexPool.GetEdgeID(vertexID);
        }

        public void Reset()
        {
            currentEdgeID = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        /// <summary>
        /// Returns this instance without resetting, so one DiskEdgeIter can't run two enumerations
        /// at once; foreach disposes it, and Dispose calls Reset, which leaves it ready for another
        /// pass.
        /// </summary>
        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        void IDisposable.Dispose()
        {
            Reset();
        }

        public int Current => currentEdgeID;

        object IEnumerator.Current => currentEdgeID;
    }
}
