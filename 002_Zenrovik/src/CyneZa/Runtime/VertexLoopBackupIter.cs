/*
 * Enumerates, from a partial mesh backup, the IDs of loops whose vertex is vertexID. It walks the
 * disk cycle of edges around the vertex and, for each edge, the radial cycle of loops on that
 * edge, yielding matching loops one at a time from MoveNext. The object is its own enumerator, so
 * GetEnumerator returns this and any walk shares one state. Dispose calls Reset, so a foreach,
 * even one left early, restarts from the first edge next time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    public class VertexLoopBackupIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMeshPartialBackup edMesh;
        protected readonly int vertexID = -1;
        /// <summary>
        /// First loop of the current edge's radial cycle, which serves as the stop marker for
        /// LoopNext.
        /// </summary>
        protected int loopID = -1;
        protected int currentEdgeID = -1;
        protected int currentLoopID = -1;

        public VertexLoopBackupIter(EdMeshPartialBackup inEdMesh, int inVertexID)
        {
            this.edMesh = inEdMesh;
            this.vertexID = inVertexID;
        }

        public bool MoveNext()
        {
            // Both IDs at -1 means the walk has not started or was reset.
            if (currentEdgeID == -1 && currentLoopID == -1)
            {
                if (!EdgeNext())
                {
                    return false;
                }
                currentLoopID = -1;
                loopID = edMesh.EdgeGetLoopID(currentEdgeID);
            }
            while (true)
            {
                while (LoopNext())
                {
                    // Loops on the edge whose vertex is not this one are passed over.
                    if (edMesh.LoopGetVertexID(currentLoopID) == vertexID)
                    {
                        return true;
                    }
                }
                if (!EdgeNext())
                {
                    break;
                }
                currentLoopID = -1;
                loopID = edMesh.EdgeGetLoopID(currentEdgeID);
            }

            return false;
        }

        /// <summary>
        /// The first call takes the vertex's first edge; later calls follow the next link on
        /// whichever end of the current edge the vertex sits. Returning to the first edge ends the
        /// cycle, so edges A, B, C yield false after C.
        /// </summary>
        bool EdgeNext()
        {
            if (currentEdgeID == -1)
            {
                currentEdgeID = edMesh.VertexGetEdgeID(vertexID);
                return currentEdgeID != -1;
            }

            if (edMesh.EdgeGetV0ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgeGetV0DLNextEdgeID(currentEdgeID);
            }
            else if (edMesh.EdgeGetV1ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgeGetV1DLNextEdgeID(currentEdgeID);
            }
            else
            {
                // An edge touching neither end means the links are broken, so the walk stops.
                var v0ID = edMesh.EdgeGetV0ID(currentEdgeID);
                var v1ID = edMesh.EdgeGetV1ID(currentEdgeID);
                Debug.Assert(v0ID == vertexID || v1ID == vertexID);
                if (v0ID != vertexID && v1ID != vertexID)
                {
                    return false;
                }
            }

            return (currentEdgeID != edMesh.VertexGetEdgeID(vertexID));
        }

        bool LoopNext()
        {
            // An edge with no loop has -1 here, so it contributes nothing.
            if (currentLoopID == -1)
            {
                currentLoopID = loopID;
                return currentLoopID != -1;
            }

            // Stops once the radial cycle comes back to the edge's first loop.
            currentLoopID = edMesh.LoopGetRadialNextID(currentLoopID);
            return (currentLoopID != loopID);
        }

        public void Reset()
        {
            // loopID needs no reset because it is reassigned when the next edge is taken.
            currentEdgeID = -1;
            currentLoopID = -1;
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
            Reset();
        }

        /// <summary>
        /// Meaningful only after MoveNext has returned true.
        /// </summary>
        public int Current => currentLoopID;

        object IEnumerator.Current => currentLoopID;
    }
}
