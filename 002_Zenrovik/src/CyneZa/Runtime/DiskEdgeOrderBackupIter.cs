/*
 * Walks the disk cycle of edges around one vertex in a partial mesh backup. The first MoveNext
 * starts at the vertex's stored edge. Each later call follows the V0 or V1 disk-next link,
 * depending on which end of the current edge is the vertex, until the walk comes back to the start
 * edge. The object is its own enumerator, so GetEnumerator returns this, and Reset or Dispose
 * rewinds it for reuse.
 */
using System.Collections.Generic;
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class DiskEdgeOrderBackupIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMeshPartialBackup edMesh;

        protected readonly int vertexID = -1;

        protected int currentEdgeID = -1;

        protected bool orderDirection = true;

        public DiskEdgeOrderBackupIter(EdMeshPartialBackup inEdMesh, int inVertexID)
        {
            edMesh = inEdMesh;
            vertexID = inVertexID;
        }

        public bool MoveNext()
        {
            // -1 marks the walk as not started; a vertex with no edge yields an empty sequence.
            if (currentEdgeID == -1)
            {
                currentEdgeID = edMesh.VertexGetEdgeID(vertexID);

                if (currentEdgeID == -1)
                    return false;
            }
            else
            {
                int v0ID = edMesh.EdgeGetV0ID(currentEdgeID);
                int v1ID = edMesh.EdgeGetV1ID(currentEdgeID);

                if (v0ID == vertexID)
                {
                    currentEdgeID = edMesh.EdgeGetV0DLNextEdgeID(currentEdgeID);
                }
                else if (v1ID == vertexID)
                {
                    currentEdgeID = edMesh.EdgeGetV1DLNextEdgeID(currentEdgeID);
                }
                else
                {
                    // An edge that does not touch the vertex ends the walk instead of following a
                    // link from the wrong end.
                    Debug.Assert(v0ID == vertexID || v1ID == vertexID);

                    if (v0ID != vertexID && v1ID != vertexID)
                    {
                        return false;
                    }
                }

                // Example: with edges 4, 7 and 9 around the vertex and 4 stored on it, the walk
                // yields 4, 7, 9, and the link back to 4 stops it.
                if (currentEdgeID == edMesh.VertexGetEdgeID(vertexID))
                    return false;
            }

            return true;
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
            Reset();
        }

        public int Current
        {
            get { return currentEdgeID; }
        }

        object System.Collections.IEnumerator.Current
        {
            get { return currentEdgeID; }
        }
    }
}
