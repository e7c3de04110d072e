/*
 * Plain data for the mesh edge pool. EdEdge holds its two vertex IDs, one loop ID, and for each
 * endpoint the previous and next edge in that vertex's linked edge list, using -1 for none.
 * ApplyOffset remaps all of these IDs after dead elements are compacted out.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public enum EdRecordState { Completed, Killed, Expired }

    [Serializable]
    public struct EdEdge {
        public int v0;
        public int v1;
        public int loop;
        /// <summary>
        /// The v0 links belong to v0's edge list and the v1 links to v1's; which pair a walk
        /// follows depends on which end matches the vertex.
        /// </summary>
        public int v0DLPrevEdge;
        public int v0DLNextEdge;
        public int v1DLPrevEdge;
        public int v1DLNextEdge;
        public EEdRenderableFlag renderableFlags;
        public override string ToString() {
            return string.Format("e {0}, {1}, {2}, {3}, {4}, {5}, {6}", v0, v1, loop, v0DLPrevEdge, v0DLNextEdge, v1DLPrevEdge, v1DLNextEdge);
        }
        /// <summary>
        /// Each buffer gives the shift for an old index: if vBuffer[7] is 2, v0 = 7 becomes 5. A -1
        /// link is kept, since it has no buffer slot.
        /// </summary>
        public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers) {
            if (v0 != -1) {
                v0 -= offsetBuffers.vBuffer[v0];
            }
            if (v1 != -1) {
                v1 -= offsetBuffers.vBuffer[v1];
            }
            if (loop != -1) {
                loop -= offsetBuffers.lBuffer[loop];
            }
            if (v0DLPrevEdge != -1) {
                v0DLPrevEdge -= offsetBuffers.eBuffer[v0DLPrevEdge];
            }
            if (v0DLNextEdge != -1) {
                v0DLNextEdge -= offsetBuffers.eBuffer[v0DLNextEdge];
            }
            if (v1DLPrevEdge != -1) {
                v1DLPrevEdge -= offsetBuffers.eBuffer[v1DLPrevEdge];
            }
            if (v1DLNextEdge != -1) {
                v1DLNextEdge -= offsetBuffers.eBuffer[v1DLNextEdge];
            }
        }
    }
}
