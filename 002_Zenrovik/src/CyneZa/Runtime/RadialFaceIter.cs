/*
 * Walks the radial cycle of loops around one edge and reports the face of each loop. It starts at
 * the edge's own loop and follows radial-next links until it returns there. GetRadialFaces fills a
 * list eagerly. An instance is a single-position enumerator that is also its own enumerable.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Iterator for polygons within the radial cycle of an edge.
    /// </summary>
    public class RadialFaceIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;

        /// <summary>
        /// Only the faces of the other loops in the cycle are added; the face of the edge's own
        /// loop is not. The walk stops after 1000 steps if the cycle never closes, and an edge with
        /// no loop adds nothing.
        /// </summary>
        public static void GetRadialFaces(EdMesh edMesh, int edgeID, List<int> edgeRadialFaces)
        {
            int loopID = edMesh.EdgePool.GetLoopID(edgeID);
            if (loopID == EdMesh.InvalidID)
                return;
            
            int limit = 1000; //Unknown negative cycle is possible.

            for (int i = 0; i < limit; i++)
            {
                loopID = edMesh.LoopPool.GetRadialNextID(loopID);

                if (loopID == edMesh.EdgePool.GetLoopID(edgeID))
                {
                    break;
                }

                edgeRadialFaces.Add(edMesh.LoopPool.GetFaceID(loopID));
            }
        }

        protected readonly int edgeID = EdMesh.InvalidID;
        protected int currentLoopID = EdMesh.InvalidID;

        public RadialFaceIter(EdMesh inEdMesh, int inEdgeID)
        {
            edMesh = inEdMesh;
            edgeID = inEdgeID;
        }

        /// <summary>
        /// The first call loads the edge's loop and returns false if the edge has none. Later calls
        /// step to the radial-next loop and end on returning to the start, so a cycle of 3 loops
        /// yields 3 faces.
        /// </summary>
        public bool MoveNext()
        {
            if (currentLoopID == EdMesh.InvalidID)
            {
                currentLoopID = edMesh.EdgePool.GetLoopID(edgeID);
                return currentLoopID != EdMesh.InvalidID;
            }
            else
            {
                currentLoopID = edMesh.LoopPool.GetRadialNextID(currentLoopID);
            }

            return (currentLoopID != edMesh.EdgePool.GetLoopID(edgeID));
        }

        public void Reset()
        {
            currentLoopID = EdMesh.InvalidID;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Both GetEnumerator forms return this same object, so two enumerations of one
            // instance share a single position.
            return this;
        }

        public IEnumerator<int> GetEnumerator()
        {
            return this;
        }

        void System.IDisposable.Dispose()
        {
            // Dispose resets the position, so the instance can be enumerated again after a foreach
            // ends.
            this.Reset();
        }

        public int Current
        {
            get { return edMesh.LoopPool.GetFaceID(currentLoopID); }
        }

        object IEnumerator.Current
        {
            get { return edMesh.LoopPool.GetFaceID(currentLoopID); }
        }
    }
}
