/*
 * Serializable pair of edge-ID and loop-ID arrays that can be built from lists, copied from
 * arrays, or sized and filled with -1. Its getters return -1 when an array is null or empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// 피처 범위에 저장되는 엣지로프 아이디, 버텍스는 유지됨.
    /// </summary>
    [Serializable]
    public struct ReservedEdgeLoopIDs
    {
        public int[] edgeIDs;
        public int[] loopIDs;

        public ReservedEdgeLoopIDs(List<int> inEdgeIDs, List<int> inLoopIDs)
        {   
            // A null list becomes an empty array rather than null.
            edgeIDs = inEdgeIDs != null ? inEdgeIDs.ToArray() : new int[0];
            loopIDs = inLoopIDs != null ? inLoopIDs.ToArray() : new int[0];
        }

        public ReservedEdgeLoopIDs(int[] inEdgeIDs, int[] inLoopIDs)
        {
            Debug.Assert(inEdgeIDs != null);
            Debug.Assert(inLoopIDs != null);

            // Fresh arrays are filled with Array.Copy, so later changes to the caller's arrays do
            // not reach this struct.
            edgeIDs = new int[inEdgeIDs.Length];
            loopIDs = new int[inLoopIDs.Length];

            Array.Copy(inEdgeIDs, edgeIDs, inEdgeIDs.Length);
            Array.Copy(inLoopIDs, loopIDs, inLoopIDs.Length);
        }

        public ReservedEdgeLoopIDs(int num)
        {
            edgeIDs = new int[num];
            loopIDs = new int[num];

            for (int i = 0; i < edgeIDs.Length; i++)
            {
                edgeIDs[i] = -1;
            }

            for (int i = 0; i < loopIDs.Length; i++)
            {
                loopIDs[i] = -1;
            }
        }

        /// <summary>
        /// A default-constructed struct has null arrays, which this check covers; any other
        /// out-of-range index throws.
        /// </summary>
        public int GetEdgeID(int index)
        {
            if (edgeIDs == null || edgeIDs.Length == 0)
            {
                return -1;
            }

            return edgeIDs[index];
        }

        public int GetLoopID(int index)
        {
            if (loopIDs == null || loopIDs.Length == 0)
            {
                return -1;
            }

            return loopIDs[index];
        }
    }
}
