/*
 * Enumerates the edge IDs around one face by following its loop ring from the face's entry loop,
 * forward or backward. The object is both the enumerable and its own enumerator, so only one
 * enumeration can run on an instance at a time. Dispose resets it, which lets the same instance be
 * used again in a later foreach.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceEdgeIter : IEnumerable<int>,IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        private readonly bool reverseIter;
        protected readonly int faceID = -1;
        protected int  currentLoopID = -1;
        
        public FaceEdgeIter(EdMesh inEdMesh,int inFaceID,bool inReverseIter = false)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            reverseIter = inReverseIter;
        }
        
        /// <summary>
        /// The first call moves onto the entry loop. Later calls step to the next or previous loop,
        /// and the walk ends on reaching the entry loop again. For example, with loops a→b→c→d, the
        /// edges of a, b, c and d are yielded, and stepping back to a returns false.
        /// </summary>
        public bool MoveNext()
        {
            if (currentLoopID == -1)
            {
                currentLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
                // A loop that belongs to a different face means the mesh links are inconsistent.
                // The error is logged and the enumeration yields nothing.
                if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
                {
                    Debug.LogError($"Face {faceID} Loop {currentLoopID} Loop's FaceID {(edMesh.LoopPool.GetFaceID(currentLoopID))}" );
                    return false;
                }
                return currentLoopID != -1;
            }

            currentLoopID = reverseIter ? edMesh.LoopPool.GetLoopPrevID(currentLoopID) : edMesh.LoopPool.GetLoopNextID(currentLoopID);
            // Stepping onto a loop of another face also ends the walk, so a broken ring can't loop
            // forever.
            if (edMesh.LoopPool.GetFaceID(currentLoopID) != faceID)
            {
                return false;
            }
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

        void System.IDisposable.Dispose()
        {
            Reset();
        }

        public int Current => GetCurrentElem();
            

        object IEnumerator.Current => GetCurrentElem();
        protected int GetCurrentElem() => edMesh.LoopPool.GetEdgeID(currentLoopID);
    }
}
