/*
 * Base iterator over a face's loops that walks the face's circular loop list from its entry loop,
 * forward by default or backward when reverseIter is set. Subclasses turn the current loop into
 * the element returned by Current. One object serves as both enumerable and enumerator:
 * GetEnumerator returns the same instance, and Dispose resets it so a finished foreach can start
 * over on the next use.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 페이스 요소의 iter
    /// </summary>
    public abstract class FaceElemIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int    faceID = -1;
        private readonly   bool   reverseIter;
        /// <summary>
        /// -1 means iteration has not started, and Reset returns the iterator to this state.
        /// </summary>
        protected          int    currentLoopID = -1;

        protected FaceElemIter(EdMesh inEdMesh, int inFaceID, bool inReverseIter = false)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            this.reverseIter = inReverseIter;
        }

        /// <summary>
        /// The first call starts at the entry loop and stops, logging an error, if that loop
        /// belongs to another face. Later calls step to the next or previous loop and stop when it
        /// belongs to another face or is the entry loop again. With loops A→B→C→A the iterator
        /// yields A, B, C.
        /// </summary>
        public bool MoveNext()
        {
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
                if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
                {
                    Debug.LogError($"Face {faceID} Loop {currentLoopID} Loop's FaceID {edMesh.LoopPool.GetFaceID(currentLoopID)}");
                    return false;
                }
                return (currentLoopID != -1);
            }
            else
            {
                this.currentLoopID = reverseIter ? 
                    edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
                
                if (edMesh.LoopPool.GetFaceID(this.currentLoopID) != this.faceID)                
                {
                    return false;
                }
                return this.currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID);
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

        void System.IDisposable.Dispose()
        {
            Reset();
        }

        protected abstract int GetCurrentElem();

        public int Current => GetCurrentElem();

        object IEnumerator.Current => GetCurrentElem();
    }
}
