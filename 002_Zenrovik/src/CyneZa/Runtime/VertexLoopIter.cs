/*
 * Enumerates the loops that start at a given vertex. It walks the disk cycle of edges around the
 * vertex and, for each edge, the radial cycle of loops on that edge. EdgeNext advances around the
 * vertex, LoopNext advances around the current edge, and MoveNext yields only loops whose VertexID
 * matches. The object is its own enumerator, so one instance serves one pass at a time. Dispose
 * resets it so a later foreach starts over.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;

namespace Zenrovik.CyneZa.Runtime
{
    // Iterate loops connected to the vertex
    public class VertexLoopIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int vertexID = EdBuilder.InvalidID;
        protected int loopID = EdBuilder.InvalidID;
        protected int currentEdgeID = EdBuilder.InvalidID;
        protected int currentLoopID = EdBuilder.InvalidID;

        public VertexLoopIter(EdMesh inEdMesh, int inVertexID)
        {
            edMesh = inEdMesh;
            vertexID = inVertexID;
        }

        public bool MoveNext()
        {
            // Both IDs invalid means the walk has not started: fetch the vertex's first edge and
            // skip edges that carry no loop.
            if (currentEdgeID == EdBuilder.InvalidID && currentLoopID == EdBuilder.InvalidID)
            {
                if (EdgeNext() == false)
                {
                    return false;
                }

                currentLoopID = EdBuilder.InvalidID;
                loopID = edMesh.EdgePool.GetLoopID(currentEdgeID);

                while (loopID == EdBuilder.InvalidID)
                {
                    if (EdgeNext() == false)
                    {
                        return false;
                    }

                    loopID = edMesh.EdgePool.GetLoopID(currentEdgeID);
                }
            }

            do
            {
                // When the radial cycle wraps, move to the next edge around the vertex. An edge
                // with no loop makes LoopNext fail at once and is passed over. For example, an
                // interior vertex shared by four quads visits four edges with two loops each and
                // yields the four loops that start at the vertex.
                if (LoopNext() == false)
                {
                    if (EdgeNext() == false)
                    {
                        return false;
                    }

                    currentLoopID = EdBuilder.InvalidID;
                    loopID = edMesh.EdgePool.GetLoopID(currentEdgeID);
                }
                else if (edMesh.LoopPool.GetVertexID(currentLoopID) == vertexID)
                {
                    return true;
                }
            }
            while (true);
        }

        bool EdgeNext()
        {
            if (currentEdgeID == EdBuilder.InvalidID)
            {
                currentEdgeID = edMesh.VertexPool.GetEdgeID(vertexID);
                return currentEdgeID != EdBuilder.InvalidID;
            }

            // Follows the disk chain of whichever end is the vertex. The walk ends on getting back
            // to the vertex's first edge, or at once if the vertex has no edge.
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

                if (v0ID != vertexID && v1ID != vertexID)
                {
                    Debug.LogError($"Wrong Vertex Edge {currentEdgeID} Iter {v0ID} {v1ID} / Vertex {vertexID}");
                    return false;
                }
            }

            return currentEdgeID != edMesh.VertexPool.GetEdgeID(vertexID);
        }

        bool LoopNext()
        {
            // The first call on an edge takes its first loop; later calls follow radial next until
            // the cycle returns to that loop.
            if (currentLoopID == EdBuilder.InvalidID)
            {
                currentLoopID = loopID;
                return currentLoopID != EdBuilder.InvalidID;
            }
            else
            {
                currentLoopID = edMesh.LoopPool.GetRadialNextID(currentLoopID);
                return currentLoopID != loopID;
            }
        }

        public void Reset()
        {
            currentEdgeID = EdBuilder.InvalidID;
            currentLoopID = EdBuilder.InvalidID;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        void IDisposable.Dispose()
        {
            this.Reset();
        }

        public int Current
        {
            get
            {
                return this.currentLoopID;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return this.currentLoopID;
            }
        }
    }
}
