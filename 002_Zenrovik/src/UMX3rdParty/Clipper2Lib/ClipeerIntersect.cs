/*
 * Assigns negative ids, counting down from -2, to intersection keys built from two index pairs and
 * a Vector2Long, stored in static dictionaries both ways. GetIndex reuses the id of a repeated
 * key; IndexClear resets everything, so ids stay unique only between clears.
 */
namespace UMX3rdParty.Clipper2Lib
{
    using System;
    using System.Collections.Generic;
    using Zenrovik.CyneZa.Runtime;
    using UnityEngine;

    public static class ClipeerIntersect
    {
        /// <summary>
        /// IndexClear
        /// </summary>
        public static void IndexClear()
        {
            intersectVetexIndex.Clear();
            vetexIndexIntersect.Clear();
            // Restarting at -2 means the next new key gets -2 again.
            newIndex = -2;
        }

        /// <summary>
        /// GetIndex
        /// </summary>
        public static int GetIndex(int i0, int i1, int o0, int o1, Vector2Long vector2Long)
        {
            var index = new ClipperIndexer(i0, i1, o0, o1, vector2Long);
            int getValue;
            // The constructor sorts each pair, so GetIndex(1,5,...) and GetIndex(5,1,...) with
            // equal other arguments find the same entry.
            if (!(intersectVetexIndex.TryGetValue(index, out getValue)))
            {
                intersectVetexIndex.Add(index, newIndex);
                vetexIndexIntersect.Add(newIndex, index);
                getValue = newIndex;
                // For example, the first new key gets -2 and the second gets -3.
                newIndex--;
            }

            return getValue;

        }
        public static Dictionary<ClipperIndexer, int> intersectVetexIndex = new Dictionary<ClipperIndexer, int>();
        /// <summary>
        /// Reverse map from an id back to its key, filled at the same time as the forward map.
        /// </summary>
        public static Dictionary<int, ClipperIndexer> vetexIndexIntersect = new Dictionary<int, ClipperIndexer>();
        public static int newIndex = -2;
        public struct ClipperIndexer
        {
            public int i0;
            public int i1;
            public int o0;
            public int o1;
            public Vector2Long vector2Long;
            public ClipperIndexer(int i0, int i1, int o0, int o1, Vector2Long vector2Long)
            {
                this.i0 = Mathf.Min(i0, i1);
                this.i1 = Mathf.Max(i0, i1);
                this.o0 = Mathf.Min(o0, o1);
                this.o1 = Mathf.Max(o0, o1);
                this.vector2Long = vector2Long;
            }

            /// <summary>
            /// ToString
            /// </summary>
            public override string ToString()
            {
                return string.Format("Index {0} {1} {2} {3}", i0, i1, o0, o1);
            }
        }

    }
}
