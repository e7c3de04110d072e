/*
 * Serializable pool part holding a list of edge seam flags.
 */
using System.Collections.Generic;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class PartialEdEdgeSeamPool : PartialPool
    {
        public List<EdEdgeFlag> edgeSeams = new List<EdEdgeFlag>();
    }
}
