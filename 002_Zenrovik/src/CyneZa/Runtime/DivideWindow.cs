/*
 * Two internal structs pair a vertex or UV ID with its outer, inner and border counterpart IDs,
 * and the vertex form also carries a normal.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    using Material = UnityEngine.Material;
    using Vector3 = UnityEngine.Vector3;
    using Vector2 = UnityEngine.Vector2;

    struct ShellVertex
    {
        internal int vertexID;
        internal Vector3 normal;
        internal int outerVertexID;
        internal int innerVertexID;
        internal int[] borderVertexID;
    }

    struct ShellUV
    {
        internal int uvID;
        internal int outerUVID;
        internal int innerUVID;
        internal int[] borderUVID;
    }
}
