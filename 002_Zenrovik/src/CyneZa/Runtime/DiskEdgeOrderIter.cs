/*
 * Walks the ring of edges around one vertex and yields edge IDs, starting from the edge the vertex
 * pool stores for that vertex. The object is its own enumerator: GetEnumerator returns this, so
 * all progress lives in currentEdgeID.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;


namespace Zenrovik.CyneZa.Runtime
{
    public class DiskEdgeOrderIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int vertexID = -1;
        protected int currentEdgeID = -1;
        protected bool orderDirection = true;


        public DiskEdgeOrderIter(EdMesh inEdMesh, int inVertexID)
        {
            this.edMesh = inEdMesh;
            this.vertexID = inVertexID;
        }

        #region IEnumerable Support
        public bool MoveNext()
        {
            // The first step reads the vertex's stored edge, and a vertex with none (-1) yields
            // nothing. Later steps follow the V0 or V1 disk link, depending on which end of the
            // current edge is this vertex.
            if (currentEdgeID == -1)
            {
                currentEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
                return currentEdgeID != -1;
            }
            else
            {
                //오더방향에 따른 처리
                if (edMesh.EdgePool.GetV0ID(currentEdgeID) == vertexID)
                    currentEdgeID = edMesh.EdgePool.GetV0DLNextEdgeID(currentEdgeID);
                else if (edMesh.EdgePool.GetV1ID(currentEdgeID) == vertexID)
                    currentEdgeID = edMesh.EdgePool.GetV1DLNextEdgeID(currentEdgeID);
                else
                {
                    // Reached only when the current edge touches the vertex at neither end; the
                    // walk then stops instead of following a link.
                    var v0 = edMesh.EdgePool.GetV0ID(currentEdgeID);
                    var v1 = edMesh.EdgePool.GetV1ID(currentEdgeID);
                    Debug.Assert(v0 == vertexID || v1 == vertexID);
                    if (v0 != vertexID && v1 != vertexID)
                        return false;
                }
            }
            // The walk ends when the links lead back to the starting edge, so each edge is
            // reported once. With edges A, B, C starting at A, MoveNext returns true for A, B and
            // C, then false.
            if (currentEdgeID == edMesh.VertexPool.GetEdgeID(vertexID))
                return false;
            return true;
        }

        public void Reset()
        {
            currentEdgeID = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        #region IDisposable Support
        /// <summary>
        /// foreach calls Dispose when it ends, and that resets currentEdgeID to -1, so a later
        /// foreach over the same instance starts again from the vertex's stored edge.
        /// </summary>
        void System.IDisposable.Dispose()
        {
            this.Reset();
        }
        #endregion
        public int Current
        {
            get { return currentEdgeID; }
        }

        object IEnumerator.Current
        {
            get { return currentEdgeID; }
        }
        #endregion
    }
}
