/*
 * Walks the circular chain of loops around one face hole in an EdMeshPartialBackup and yields one
 * int per loop through the subclass's GetCurrentElem. The object is its own enumerator, because
 * GetEnumerator returns this. Two foreach loops over one instance therefore share currentLoopID,
 * and Dispose resets it so the next foreach starts again at the entry loop.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class FaceHoleElemBackupIter : IEnumerable<int>, IEnumerator<int>
    {
        protected FaceHoleElemBackupIter(EdMeshPartialBackup inEdMesh, int inFaceHoleID)
        {
            edMesh = inEdMesh;
            faceHoleID = inFaceHoleID;
        }

        public bool MoveNext()
        {
            // A value of -1 means iteration has not started, so the first call fetches the entry
            // loop. An entry of -1 means the hole has no loops, and iteration ends at once.
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FaceHoleGetEntryLoopID(faceHoleID);
                return currentLoopID != -1;
            }
            else
            {
                currentLoopID = edMesh.LoopGetLoopNextID(currentLoopID);
                // Stops when following the next links comes back to the entry loop, so each loop
                // in the ring is yielded once.
                return currentLoopID != edMesh.FaceHoleGetEntryLoopID(faceHoleID);
            }
        }

        public void Reset()
        {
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

        public int Current => GetCurrentElem();

        object IEnumerator.Current => GetCurrentElem();

        protected abstract int GetCurrentElem();

        protected readonly EdMeshPartialBackup edMesh;

        protected readonly int faceHoleID = -1;
        protected int currentLoopID = -1;
    }
}
