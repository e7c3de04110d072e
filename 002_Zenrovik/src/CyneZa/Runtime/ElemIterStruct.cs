/*
 * Two hand-written enumerators that act as their own enumerable: GetEnumerator returns the
 * instance itself, and Dispose resets it, so a foreach leaves the instance ready to be walked
 * again. Because there is only one cursor, an instance cannot be walked by two loops at once.
 * FaceHoleElemIter walks a face hole's loop cycle and leaves the reported value to subclasses.
 * DiskEdgeBackupIter walks the edges around a vertex of an EdMeshPartialBackup, and its static
 * GetDiskEdges does the same walk into a list with a step limit.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class FaceHoleElemIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int faceHoleID = -1;
        protected int currentLoopID = -1;

        protected FaceHoleElemIter(EdMesh inEdMesh, int inFaceHoleID)
        {
            edMesh = inEdMesh;
            faceHoleID = inFaceHoleID;
        }

        public bool MoveNext()
        {
            // -1 means the walk has not started, so the first call loads the hole's entry loop. A
            // hole with no entry loop yields nothing.
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FaceHolePool.GetEntryLoopID(faceHoleID);
                return currentLoopID != -1;
            }
            // Later calls follow next links and stop on coming back to the entry loop, so the
            // entry loop is reported only once.
            currentLoopID = edMesh.LoopPool.GetLoopNextID(currentLoopID);
            return currentLoopID != edMesh.FaceHolePool.GetEntryLoopID(faceHoleID);
        }

        public void Reset()
        {
            currentLoopID = -1;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        void System.IDisposable.Dispose()
        {
            this.Reset();
        }
        object System.Collections.IEnumerator.Current => GetCurrentElem();
        public int Current => GetCurrentElem();
        /// <summary>
        /// Subclasses turn currentLoopID into the value that is reported.
        /// </summary>
        protected abstract int GetCurrentElem();
    }

    public class DiskEdgeBackupIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMeshPartialBackup edMesh;
        public DiskEdgeBackupIter(EdMeshPartialBackup inEdMesh, int inVertexID)
        {
            edMesh = inEdMesh;
            vertexID = inVertexID;
        }

        /// <summary>
        /// Appends the vertex's disk edges to edgeIDs, starting with its stored edge. Each step
        /// uses the V0 or V1 disk link depending on which end of the edge the vertex is, and the
        /// walk ends when the stored edge comes round again. It gives up after 1000 steps with a
        /// logged error, and a vertex with no edge adds nothing.
        /// </summary>
        public static void GetDiskEdges(EdMeshPartialBackup inEdMesh, int inVertexID, List<int> edgeIDs)
        {
            int walkerEdgeID;
            //////////////////////////////////////////////////////////////////////////
            const int _EdgeVisitBufferSize = 1000;
            //////////////////////////////////////////////////////////////////////////
            walkerEdgeID = inEdMesh.VertexGetEdgeID(inVertexID);
            if (walkerEdgeID == -1)
                return;
            edgeIDs.Add(walkerEdgeID);

            int i = 0;
            for (; i < _EdgeVisitBufferSize; i++)
            {
                if (inEdMesh.EdgeGetV0ID(walkerEdgeID) == inVertexID)
                {
                    walkerEdgeID = inEdMesh.EdgeGetV0DLNextEdgeID(walkerEdgeID);
                }
                else if (inEdMesh.EdgeGetV1ID(walkerEdgeID) == inVertexID)
                {
                    walkerEdgeID = inEdMesh.EdgeGetV1DLNextEdgeID(walkerEdgeID);
                }
                else
                {
                    // The edge does not touch the vertex, so the chain is broken. The assert
                    // reports this and the walk ends.
                    int v0 = inEdMesh.EdgeGetV0ID(walkerEdgeID);
                    int v1 = inEdMesh.EdgeGetV1ID(walkerEdgeID);

                    Debug.Assert(v0 == inVertexID || v1 == inVertexID);
                    if (v0 != inVertexID && v1 != inVertexID)
                        return;
                }
                if (walkerEdgeID != inEdMesh.VertexGetEdgeID(inVertexID)) // bounded to vert == cycle
                {
                    edgeIDs.Add(walkerEdgeID);
                }
                else
                    return;
            }
            if (i == _EdgeVisitBufferSize)
            {
                Debug.LogError("Wrong Disk Edge");
            }
        }
        protected readonly int vertexID = -1;
        protected int currentEdgeID = -1;
        /// <summary>
        /// Same disk step as GetDiskEdges, one edge per call. The first call yields the stored
        /// edge, later calls stop on coming back to it, and there is no step limit.
        /// </summary>
        public bool MoveNext()
        {
            if (currentEdgeID == -1)
            {
                currentEdgeID = edMesh.VertexGetEdgeID(vertexID);
                return currentEdgeID != -1;
            }
            else if (edMesh.EdgeGetV0ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgeGetV0DLNextEdgeID(currentEdgeID);
            }
            else if (edMesh.EdgeGetV1ID(currentEdgeID) == vertexID)
            {
                currentEdgeID = edMesh.EdgeGetV1DLNextEdgeID(currentEdgeID);
            }
            else
            {
                int v0 = edMesh.EdgeGetV0ID(currentEdgeID);
                int v1 = edMesh.EdgeGetV1ID(currentEdgeID);

                Debug.Assert(v0 == vertexID || v1 == vertexID);
                if (v0 != vertexID && v1 != vertexID)
                    return false;
            }
            return currentEdgeID != edMesh.VertexGetEdgeID(vertexID);
        }

        public void Reset()
        {
            currentEdgeID = -1;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return this;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        void System.IDisposable.Dispose()
        {
            this.Reset();
        }
        object System.Collections.IEnumerator.Current => currentEdgeID;
        public int Current => currentEdgeID;
    }
}
