/*
 * Walks the loops around an edge, starting from the edge's loop and following GetRadialNextID
 * until it comes back to the start. The object is its own enumerator, so two enumerations of one
 * instance share the cursor. Dispose resets the cursor, which lets a finished foreach be repeated.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    public class RadialLoopIter : IEnumerable<int>, IEnumerator<int>, System.Collections.IEnumerator
    {
        protected readonly EdMesh edMesh;
        protected readonly int loopID = -1;
        protected int currentLoopID = -1;

        public RadialLoopIter(EdMesh inEdMesh, int inEdgeID)
        {
            edMesh = inEdMesh;
            loopID = edMesh.EdgePool.GetLoopID(inEdgeID);
        }

        public bool MoveNext()
        {
            // An edge without a loop yields nothing. Example: loops 5 then 8 yield 5 and 8, and
            // the walk stops when 5 comes round again.
            if (currentLoopID == -1)
            {
                currentLoopID = loopID;
                return currentLoopID != -1;
            }
            else
            {

                currentLoopID = edMesh.LoopPool.GetRadialNextID(currentLoopID);
                return currentLoopID != loopID;
            }
        }

        public void Reset()
        {
            currentLoopID = -1;
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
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

        public int Current => currentLoopID;

        object System.Collections.IEnumerator.Current => currentLoopID;
    }
}
