/*
 * Enumerates the loop IDs around one face of an EdMeshPartialBackup. It starts at the face's entry
 * loop and follows next links, or previous links when reversed, until the walk returns to the
 * entry loop or leaves the face. The object is its own enumerator, so GetEnumerator returns this
 * instance and Dispose resets it for the next foreach.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime{
    public class FaceLoopBackupIter : IEnumerable<int>, IEnumerator<int>, IDisposable{
        protected readonly EdMeshPartialBackup edMesh;
        private readonly bool reverseBackupIter;
        protected readonly int faceID = -1;
        protected int currentLoopID = -1;

        public FaceLoopBackupIter(EdMeshPartialBackup inEdMesh, int inFaceID, bool inReverseBackupIter = false)
        {
            edMesh = inEdMesh;
            faceID = inFaceID;
            reverseBackupIter = inReverseBackupIter;
        }

        protected int GetCurrentElem()
        {
            return currentLoopID;
        }

        public bool MoveNext()
        {
            // -1 marks a walk not yet started; the first call yields the entry loop, unless that
            // loop names another face, which is logged as an error and ends the walk.
            if (currentLoopID == -1) {
                currentLoopID = edMesh.FaceGetEntryLoopID(faceID);
                
                if (edMesh.LoopGetFaceID(currentLoopID) != faceID) {
                    Debug.LogError($"Face {faceID} Loop {currentLoopID} Loop\'s FaceID {edMesh.LoopGetFaceID(currentLoopID)}");
                    return false;
                }
                
                return currentLoopID != -1;
            }
            currentLoopID = reverseBackupIter ? edMesh.LoopGetLoopPrevID(currentLoopID) : edMesh.LoopGetLoopNextID(currentLoopID);

            // Stepping onto a loop of another face ends the walk, as does returning to the entry,
            // e.g. loops 4, 7, 9 linked back to 4 yield 4, 7, 9.
            if (edMesh.LoopGetFaceID(currentLoopID) != faceID) {
                return false;
            }

            return currentLoopID != edMesh.FaceGetEntryLoopID(faceID);
        }

        public void Reset()
        {
            currentLoopID = -1;
        }

        IEnumerator IEnumerable.GetEnumerator() {
            return this;
        }

        public IEnumerator<int> GetEnumerator() {
            return this;
        }

        public int Current => GetCurrentElem();

        object IEnumerator.Current => GetCurrentElem();

        void IDisposable.Dispose()
        {
            Reset();
        }
    }
}
