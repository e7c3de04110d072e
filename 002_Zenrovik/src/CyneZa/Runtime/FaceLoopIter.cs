/*
 * Enumerates the loop ids around one face by following loopNext, or loopPrev when reversed, from
 * the face's entry loop until the ring returns to it or reaches a loop of another face. The object
 * is its own enumerator and holds a single position; Reset and Dispose return it to the start, so
 * a finished foreach can reuse it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceLoopIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int faceID = -1;
        protected int currentLoopID = -1;
        private readonly bool reverseIter;
        public FaceLoopIter(EdMesh inEdMesh, int inFaceID, bool inReverseIter = false)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            reverseIter = inReverseIter;
        }

        protected int GetCurrentElem()
        {
            return currentLoopID;
        }

        public bool MoveNext()
        {
            // The first call starts at the entry loop, and stops with an error log if that loop
            // names another face.
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
                if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
                {
                    Debug.LogError($"Face {faceID} Loop {currentLoopID} Loop's FaceID {edMesh.LoopPool.GetFaceID(currentLoopID)}");
                    return false;
                }
                return currentLoopID != -1;
            }
            currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
            {
                return false;
            }
            // Example: a face with loops 10 → 11 → 12 → 10 and entry 10 yields 10, 11, 12.
            return currentLoopID != edMesh.FacePool.GetEntryLoopID(faceID);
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

        public int Current
        {
            get
            {
                return GetCurrentElem();
            }
        }


        object IEnumerator.Current
        {
            get
            {
                return GetCurrentElem();
            }
        }
    }
}
