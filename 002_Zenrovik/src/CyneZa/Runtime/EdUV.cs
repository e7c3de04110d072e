/*
 * Defines an order-independent key for a pair of UV IDs with a matching comparer, and a
 * serializable UV record holding a vertex index.
 */
using System.Collections.Generic;
using UnityEngine;
using MessagePack;
using System.Runtime.CompilerServices;
using System;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdUVEdgeKey
    {
        public int uvID0;
        public int uvID1;

        public EdUVEdgeKey(int inUVID0, int inUVID1)
        {
            this.uvID0 = inUVID0;
            this.uvID1 = inUVID1;
        }
    }

    public class EdUVEdgeKeyComparer : IEqualityComparer<EdUVEdgeKey>
    {
        public bool Equals(EdUVEdgeKey a, EdUVEdgeKey b)
        {
            return (a.uvID0 == b.uvID0 && a.uvID1 == b.uvID1) || (a.uvID0 == b.uvID1 && a.uvID1 == b.uvID0);
        }

        public int GetHashCode(EdUVEdgeKey edgeKey)
        {
            // XOR is symmetric, so (2,5) and (5,2) both hash to 7, consistent with Equals.
            return edgeKey.uvID0.GetHashCode() ^ edgeKey.uvID1.GetHashCode();
        }
    }

    [Serializable]
    public struct EdUV
    {
        public int vertex;          // Gap-merged cached index for performance
        public override string ToString()
        {
            return string.Format("v {0}", vertex);
        }
        
        public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            if (vertex != EdBuilder.InvalidID)
            {
                // Shifts the index down by the buffer value at the old index. For example, vertex
                // 10 with vBuffer[10] = 3 becomes 7. InvalidID is left alone.
                vertex -= offsetBuffers.vBuffer[vertex];
            }
        }


    }
}
