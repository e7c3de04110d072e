/*
 * Enumerates a face's loop IDs, starting at the loop of one vertex and walking forward up to, but
 * not including, the loop of another vertex. The object is its own enumerator, so a second
 * enumeration shares the same position. Dispose calls Reset, which lets a finished foreach start
 * again from the beginning.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class LoopIterFromVertex0ToVertex1OneAhead : IEnumerable<int>, IEnumerator<int>
    {
        private readonly EdMesh edMesh;

        private readonly int faceID = -1;

        private readonly int startVertexID = -1;
        private readonly int endVertexID = -1;

        private int currentLoopID = -1;

        public LoopIterFromVertex0ToVertex1OneAhead(EdMesh inEdMesh, int inFaceID, int inVertexID0, int inVertexID1)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            startVertexID = inVertexID0;
            endVertexID = inVertexID1;
        }

        protected int GetCurrentElem() { return currentLoopID; }

        public bool MoveNext()
        {
            // The first call scans the face for the loop of startVertexID and returns false when
            // none is found.
            if (currentLoopID == -1)
            {
                foreach (int i in new FaceLoopIter(edMesh, faceID))
                {
                    if (edMesh.LoopPool.GetVertexID(i) == startVertexID)
                    {
                        currentLoopID = i;
                        break;
                    }
                }

                return (currentLoopID != -1);
            }
            else
            {
                currentLoopID = edMesh.LoopPool.GetLoopNextID(currentLoopID);
                // Stops as soon as the next loop reaches endVertexID. For loops on vertices
                // A,B,C,D with start B and end D, it yields the loops of B and C.
                return (edMesh.LoopPool.GetVertexID(currentLoopID) != endVertexID);
            }
        }

        public void Reset()
        {
            currentLoopID = -1;
        }

        IEnumerator IEnumerable.GetEnumerator() { return this; }
        public IEnumerator<int> GetEnumerator() { return this; }

        void System.IDisposable.Dispose()
        {
            Reset();
        }
        public int Current
        {
            get { return GetCurrentElem(); }
        }
        object IEnumerator.Current
        {
            get { return GetCurrentElem(); }
        }
    }
}
