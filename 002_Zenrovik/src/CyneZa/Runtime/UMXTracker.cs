/*
 * Walks a chain of EdMesh element IDs as an int sequence: the first MoveNext yields initElemID,
 * and each later call delegates to the subclass's StepNext. The object is its own enumerator, so
 * only one pass runs at a time, and Dispose resets it for reuse.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using TMesh = System.UInt16;

namespace Zenrovik.CyneZa.Runtime
{
    public abstract class UMXTracker : IEnumerable<int>, IEnumerator<int>
    {
        protected readonly EdMesh edMesh;
        protected readonly int initElemID = -1;

        public int Current { get; protected set; } = -1;

        HashSet<int> loopCheck = new HashSet<int>();

        protected UMXTracker(EdMesh inEdMesh, int inInitElemID)
        {
            this.edMesh = inEdMesh;
            initElemID = inInitElemID;
        }

        protected abstract bool StepNext();

        public bool MoveNext()
        {
            if (Current == -1)
            {
                Current = initElemID;
                loopCheck.Clear();
                return Current != -1;
            }
            // Stops on a repeated ID other than the start, so a broken chain ends instead of
            // looping forever; what happens on returning to the start is left to StepNext.
            if (loopCheck.Contains(Current) && Current != initElemID)
            {
                return false;
            }
            loopCheck.Add(Current);
            return StepNext();
        }

        object IEnumerator.Current => Current;

        public void Reset() 
        {
            this.Current = -1;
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
    }
}
