/*
 * Flattens an edge pool into one MessagePack array per edge attribute, so edge i's vertex ids,
 * loop id, neighbour-edge links and renderable flags all sit at index i across the arrays.
 * Serialize reads each attribute through the pool's getters. Deserialize empties the pool,
 * allocates room for the stored count and writes each edge back at its own index, which keeps ids
 * that point at other edges valid.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct EdEdgePoolDataPack
    {
        [Key(0)]
        public int[] v0;
        [Key(1)]
        public int[] v1;
        [Key(2)]
        public int[] loop;
        [Key(3)]
        public int[] v0DLPrevEdge;
        [Key(4)]
        public int[] v0DLNextEdge;
        [Key(5)]
        public int[] v1DLPrevEdge;
        [Key(6)]
        public int[] v1DLNextEdge;
        [Key(7)]
        public EEdRenderableFlag[] renderableFlags;

        public void Serialize(EdEdgePool edgePool)
        {
            // Expects every slot up to the last used index to be alive, so that indices 0..count-1
            // cover every edge. Debug.Assert only logs; it does not stop the copy.
            Debug.Assert(edgePool.GetAliveElemCount() == edgePool.GetArrayLastIndex());
            int aliveElemCount = edgePool.GetAliveElemCount();
            this.v0 = new int[aliveElemCount];
            this.v1 = new int[aliveElemCount];
            this.loop = new int[aliveElemCount];
            this.v0DLPrevEdge = new int[aliveElemCount];
            this.v0DLNextEdge = new int[aliveElemCount];
            this.v1DLPrevEdge = new int[aliveElemCount];
            this.v1DLNextEdge = new int[aliveElemCount];
            this.renderableFlags = new EEdRenderableFlag[aliveElemCount];
            for (int i = 0; i < aliveElemCount; i++)
            {
                this.renderableFlags[i] = edgePool.GetRenderableFlags(i);
                this.v0[i] = edgePool.GetV0ID(i);
                this.v1[i] = edgePool.GetV1ID(i);
                this.loop[i] = edgePool.GetLoopID(i);
                this.v0DLPrevEdge[i] = edgePool.GetV0DLPrevEdgeID(i);
                this.v0DLNextEdge[i] = edgePool.GetV0DLNextEdgeID(i);
                this.v1DLPrevEdge[i] = edgePool.GetV1DLPrevEdgeID(i);
                this.v1DLNextEdge[i] = edgePool.GetV1DLNextEdgeID(i);
            }
        }

        internal void Deserialize(EdEdgePool edgePool)
        {
            // All eight arrays must have the same length as v0, which sets the edge count. A
            // shorter array would throw inside the loop.
            Debug.Assert(this.v0.Length == this.v1.Length);
            Debug.Assert(this.v0.Length == this.loop.Length);
            Debug.Assert(this.v0.Length == this.v0DLPrevEdge.Length);
            Debug.Assert(this.v0.Length == this.v0DLNextEdge.Length);
            Debug.Assert(this.v0.Length == this.v1DLPrevEdge.Length);
            Debug.Assert(this.v0.Length == this.v1DLNextEdge.Length);
            Debug.Assert(this.v0.Length == this.renderableFlags.Length);
            int length = this.v0.Length;
            // Emptying the pool before AllocHeap drops any existing edges, so the pool ends up
            // holding exactly the stored ones.
            edgePool.Empty();
            edgePool.AllocHeap(length, true);
            for (int i = 0; i < length; i++)
            {
                edgePool.Deserialize(i, this.v0[i], this.v1[i], this.loop[i], this.v0DLPrevEdge[i], this.v0DLNextEdge[i], this.v1DLPrevEdge[i], this.v1DLNextEdge[i], this.renderableFlags[i]);
            }
        }
    }
}
