/*
 * Enumerates the IDs of alive elements in an element pool by scanning header alive flags upward
 * from -1. Each iterator is both its own enumerable and its own enumerator, so one instance holds
 * a single position. The Dispose call at the end of a foreach resets it to -1 so it can be
 * enumerated again. EdgeIter binds the same scan to a mesh's edge pool.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class ElemIter : IEnumerable<int>, IEnumerator<int>
    {
        protected EdElemPool memPool = null;
        protected int currentID = -1;

        public ElemIter(EdElemPool inMemPool)
        {
            memPool = inMemPool;
        }

        object IEnumerator.Current => currentID;

        public int Current => currentID;

        /// <summary>
        /// Returns false once the scan reaches GetArrayLastIndex. For example, alive flags at 0 and
        /// 2 with a last index of 4 yield 0 and 2, then stop with currentID at 4.
        /// </summary>
        public virtual bool MoveNext()
        {
            StepToNextID();
            return currentID < memPool.GetArrayLastIndex();
        }

        public void Reset()
        {
            currentID = -1;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            // Returns the same object without resetting it, so two enumerations of one instance
            // share a position.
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

        protected void StepToNextID()
        {
            for (int i = currentID + 1; i < memPool.GetArrayLastIndex(); ++i)
            {
                if (memPool.GetElemHeaderRef(i).alive)
                {
                    currentID = i;
                    return;
                }
            }
            // Parking at the end index makes further MoveNext calls return false until Reset.
            currentID = memPool.GetArrayLastIndex(); // end of pool
        }
    }

    public class EdgeIter : ElemIter
    {
        public EdgeIter(EdMesh inMesh)
            : base(inMesh.EdgePool)
        {
        }
    }

}
