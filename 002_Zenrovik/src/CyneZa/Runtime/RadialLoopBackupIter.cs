/*
 * Walks the radial cycle of loops around one edge of a partial mesh backup. The constructor looks
 * up the edge's first loop, the first MoveNext yields it, and later calls follow each loop's
 * radial-next link until the walk returns to the start. The iterator is its own enumerable, so
 * GetEnumerator hands back this same object. The Dispose that foreach calls resets it, so it can
 * be walked again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RadialLoopBackupIter : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMeshPartialBackup edMesh;
        protected readonly int loopID = -1;
        protected int currentLoopID = -1;

        public RadialLoopBackupIter(EdMeshPartialBackup inEdMesh, int inEdgeID)
		{
            edMesh = inEdMesh;
            loopID = edMesh.EdgeGetLoopID(inEdgeID);
		} 

        public bool MoveNext()
        {
            if (currentLoopID == -1)
            {
                currentLoopID = loopID;
                // An edge with no loop yields nothing, and Current stays -1 before the first
                // MoveNext.
                return (currentLoopID != -1);
            }
            else
            {
                currentLoopID = edMesh.LoopGetRadialNextID(currentLoopID);
                return (currentLoopID != loopID);
            }
        }
        public void Reset()
        {
            currentLoopID = -1;
        }
        #region IEnumerator<int> Members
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
                return currentLoopID;
            }
        }

        object IEnumerator.Current
        {
            get
            {
                return currentLoopID;
            }
        }
        #endregion
    }
}
