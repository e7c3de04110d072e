/*
 * Bit flags that pick vertex, edge or face parts; ALL sets all three.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
    [Flags, Serializable]
    public enum BvhBuildHint : byte
    {
        None = 0x0,
        Vertex = 0x01,
        Edge = 0x2,
        Face = 0x4,
        ALL = 0x7
    }
}
