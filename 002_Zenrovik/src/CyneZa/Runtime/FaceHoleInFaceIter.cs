/*
 * Lists the hole IDs of one face by following a linked chain: the face's entry hole, then each
 * hole's next hole until -1. The object is its own enumerator, so two walks can't run over one
 * instance at the same time. Dispose resets it to -1, which leaves it ready to walk again after a
 * foreach.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class FaceHoleInFaceIter : IEnumerable<int>, IEnumerator<int>
    {
        protected EdMesh edMesh;
        protected int faceID;
        protected int currentHoleID;
        public FaceHoleInFaceIter(EdMesh inEdMesh, int inFaceID)
        {
            this.edMesh = inEdMesh;
            this.faceID = inFaceID;
            this.currentHoleID = -1;
        }

        object IEnumerator.Current => this.currentHoleID;
        public int Current => this.currentHoleID;

        /// <summary>
        /// -1 means both "not started" and "finished", so calling MoveNext after the end starts
        /// over from the entry hole.
        /// </summary>
        public virtual bool MoveNext()
        {
            if (this.currentHoleID == -1)
            {
                this.currentHoleID = this.edMesh.FacePool.GetEntryHoleID(this.faceID);
                return this.currentHoleID != -1;
            }

            this.currentHoleID = this.edMesh.FaceHolePool.GetNextHoleID(this.currentHoleID);
            return this.currentHoleID != -1;
        }

        public void Reset()
        {
            this.currentHoleID = -1;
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
            this.Reset();
        }
    }

}
