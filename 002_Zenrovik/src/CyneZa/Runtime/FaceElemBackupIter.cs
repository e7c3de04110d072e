/*
 * Walks the loops that ring one face of an EdMeshPartialBackup, starting at the face's entry loop
 * and following next links (or prev links when reversed). Subclasses turn the current loop ID into
 * the value yielded through GetCurrentElem. The object is its own enumerator: GetEnumerator
 * returns this, so all loops over one instance share the same cursor. Dispose calls Reset, so the
 * same instance can run another foreach afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    public abstract class FaceElemBackupIter : IEnumerable<int>, IEnumerable, IEnumerator<int>, IEnumerator, System.IDisposable
    {
        protected readonly EdMeshPartialBackup edMesh;
        protected readonly int faceID = -1;
        private readonly bool reverseBackupIter;

        /// <summary>
        /// Cursor into the loop ring; -1 means the walk has not started.
        /// </summary>
        protected int currentLoopID = -1;

        protected FaceElemBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID, bool inReverseBackupIter = false)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            reverseBackupIter = inReverseBackupIter;
        }

        public bool MoveNext()
        {
            // The first step jumps to the entry loop. If that loop does not point back to this
            // face, the error is logged and the walk yields nothing.
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FaceGetEntryLoopID(faceID);
                if (edMesh.LoopGetFaceID(currentLoopID) != faceID)
                {
                    Debug.LogError(string.Format($"Face {faceID} Loop {currentLoopID} Loop's FaceID {edMesh.LoopGetFaceID(currentLoopID)}"));
                    return false;
                }
                return currentLoopID != -1;
            }

            currentLoopID = reverseBackupIter ? edMesh.LoopGetLoopPrevID(currentLoopID) : edMesh.LoopGetLoopNextID(currentLoopID);

            // A link that leaves this face ends the walk early instead of wandering into a
            // neighbouring face.
            if (edMesh.LoopGetFaceID(currentLoopID) != faceID)
            {
                return false;
            }
            // The walk ends once it wraps back to the entry loop, so each loop of the ring is
            // yielded once.
            return currentLoopID != edMesh.FaceGetEntryLoopID(faceID);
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

        void System.IDisposable.Dispose()
        {
            Reset();
        }

        public int Current { get { return GetCurrentElem(); } }
        protected abstract int GetCurrentElem();
        object IEnumerator.Current { get { return GetCurrentElem(); } }
    }
}
