/*
 * Defines an undirected edge key over two vertex IDs: the comparer treats (a, b) and (b, a) as one
 * edge, so lookups match from either end.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public struct EdEdgeKey
    {
        public int vertexID0;
        public int vertexID1;

        public bool IsVertex { get { return vertexID0 == vertexID1; } }

        public EdEdgeKey(int inVertexID0, int inVertexID1)
        {
            this.vertexID0 = inVertexID0;
            this.vertexID1 = inVertexID1;
        }

        public override string ToString()
        {
            return string.Format("{0} / {1}", vertexID0, vertexID1);
        }
    }


    public class EdEdgeKeyComparer : IEqualityComparer<EdEdgeKey>
    {
        public bool Equals(EdEdgeKey a, EdEdgeKey b)
        {
            return (a.vertexID0 == b.vertexID0 && a.vertexID1 == b.vertexID1) ||
             (a.vertexID0 == b.vertexID1 && a.vertexID1 == b.vertexID0);
        }

        public int GetHashCode(EdEdgeKey edgeKey)
        {
            // XOR is symmetric, so swapped keys hash alike as Equals requires; a key with equal
            // IDs hashes to 0.
            return edgeKey.vertexID0.GetHashCode() ^ edgeKey.vertexID1.GetHashCode();
        }
    }
}
