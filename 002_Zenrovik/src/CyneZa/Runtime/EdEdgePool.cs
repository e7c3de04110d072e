/*
 * Stores edge records for the mesh element pools in a serialized array indexed by element ID, next
 * to the alive/dead headers and valid size kept by the base pool. Each edge holds two vertex IDs,
 * an owning loop ID, previous and next edge links at each endpoint, and renderable flags. Join and
 * Add merge another pool by shifting every stored ID by per-kind offsets. ClearDead compacts the
 * alive edges, and RemapIDs rewrites references through mapping tables, so each needs tables built
 * for the current ID layout. Storage grows through the base pool, which calls OnAllocHeap to
 * resize the edge array in step with the headers.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class EdEdgePool : EdElemPool
    {
        /// <summary>
        /// Indexed by element ID; its length is the pool capacity and can exceed the valid size.
        /// </summary>
        [SerializeField]
        EdEdge[] edges;
        public EdEdge[] Edges { get => edges; }
        /// <summary>
        /// Reports the edge array's length to the base pool, which uses it as the current capacity
        /// when resizing.
        /// </summary>
        protected override int ArrayOldCapacity { get => edges.Length; }

        /// <summary>
        /// Copies the base pool state, then the first edges.Length entries into the destination
        /// array; destination slots past that length keep whatever they held.
        /// </summary>
        public void Clone(EdEdgePool destPool)
        {
            base.Clone(destPool);
            Array.Copy(edges, destPool.edges, edges.Length);
        }

        /// <summary>
        /// Unlike Clone, destination slots beyond the source length are overwritten with a default
        /// edge, so no stale edges remain there.
        /// </summary>
        public void Copy(EdEdgePool destPool)
        {
            base.Copy(destPool);
            Array.Copy(edges, destPool.edges, edges.Length);
            if (edges.Length < destPool.edges.Length)
            {
                EdEdge zeroEdge = new EdEdge();
                for (int id = edges.Length; id < destPool.edges.Length; id++)
                {
                    destPool.edges[id] = zeroEdge;
                }
            }
        }

        /// <summary>
        /// Pairs headers[i] with inEdges[i] by position and writes the edge data into the slot
        /// named by headers[i].id, so both lists must be in the same order; headers are applied
        /// first through the base pool.
        /// </summary>
        public void UpdateElement(List<EdElemHeader> headers, List<EdEdge> inEdges)
        {
            UpdateElementHeaders(headers);
            for (int i = 0; i < headers.Count; i++)
            {
                int id = headers[i].id;
                edges[id].renderableFlags = inEdges[i].renderableFlags;
                edges[id].v0 = inEdges[i].v0;
                edges[id].v1 = inEdges[i].v1;
                edges[id].loop = inEdges[i].loop;
                edges[id].v0DLPrevEdge = inEdges[i].v0DLPrevEdge;
                edges[id].v0DLNextEdge = inEdges[i].v0DLNextEdge;
                edges[id].v1DLPrevEdge = inEdges[i].v1DLPrevEdge;
                edges[id].v1DLNextEdge = inEdges[i].v1DLNextEdge;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EdEdge Get(int id)
        {
            return edges[id];
        }

        /// <summary>
        /// Drops all edges by replacing the array with a zero-length one after the base pool is
        /// emptied.
        /// </summary>
        public override void Empty()
        {
            base.Empty();
            edges = new EdEdge[0];
        }

        /// <summary>
        /// Appends every slot of the other pool up to its valid size, dead ones included. Add keeps
        /// a dead slot's header but writes no edge data for it, so every ID shifts by the same edge
        /// offset.
        /// </summary>
        public void Join(EdEdgePool pool, EdElemOffset elemOffset)
        {
            for (int ePoolID = 0; ePoolID < pool.arrayValidSize; ePoolID++)
            {
                Add(ePoolID, pool.headers[ePoolID], pool.edges[ePoolID], elemOffset);
            }
        }

        /// <summary>
        /// Compacts alive edges toward the front: an alive edge at index i moves to i minus its
        /// eBuffer entry, then ApplyOffset shifts the IDs it stores. For example, with edges 0 and
        /// 2 alive and edge 1 dead, an eBuffer value of 1 at index 2 moves edge 2 to slot 1. The
        /// assert requires the new indices to be consecutive.
        /// </summary>
        public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            int elemStart = -1;
            int visibleCount = 0;
            for (int i = 0; i < arrayValidSize; i++)
            {
                int EOffset = offsetBuffers.eBuffer[i];
                if (IsAlive(i))
                {
                    Debug.Assert(EOffset != -1);
                    int newElem = i - EOffset;
                    Debug.Assert(elemStart == -1 || newElem - elemStart == 1);
                    edges[newElem] = edges[i];
                    edges[newElem].ApplyOffset(offsetBuffers);
                    elemStart = newElem;
                    visibleCount++;
                }
            }
            // Trimming to the alive count relies on compaction having left all alive edges in
            // slots 0 to visibleCount - 1.
            Array.Resize(ref edges, visibleCount);
            ClearAndReduceSize(visibleCount);
        }

        /// <summary>
        /// Rewrites the vertex, loop and edge references of each alive edge through the mapper's
        /// tables, which are indexed by the old ID; dead slots are left as they are.
        /// </summary>
        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            for (int i = 0; i < edges.Length; i++)
            {
                if (headers[i].alive)
                {
                    edges[i].v0 = idMapper.VertexIDMapper[edges[i].v0];
                    edges[i].v1 = idMapper.VertexIDMapper[edges[i].v1];
                    edges[i].loop = idMapper.LoopIDMapper[edges[i].loop];
                    edges[i].v0DLPrevEdge = idMapper.EdgeIDMapper[edges[i].v0DLPrevEdge];
                    edges[i].v0DLNextEdge = idMapper.EdgeIDMapper[edges[i].v0DLNextEdge];
                    edges[i].v1DLPrevEdge = idMapper.EdgeIDMapper[edges[i].v1DLPrevEdge];
                    edges[i].v1DLNextEdge = idMapper.EdgeIDMapper[edges[i].v1DLNextEdge];
                }
            }
        }

        /// <summary>
        /// Fills one slot from stored values and marks its header alive; the array must already be
        /// large enough for id.
        /// </summary>
        internal void Deserialize(int id, int v0, int v1, int loop, int v0DLPrevEdge, int v0DLNextEdge, int v1DLPrevEdge, int v1DLNextEdge, EEdRenderableFlag eEdRenderableFlag)
        {
            InitHeader(id, true);
            edges[id].v0 = v0;
            edges[id].v1 = v1;
            edges[id].loop = loop;
            edges[id].v0DLPrevEdge = v0DLPrevEdge;
            edges[id].v0DLNextEdge = v0DLNextEdge;
            edges[id].v1DLPrevEdge = v1DLPrevEdge;
            edges[id].v1DLNextEdge = v1DLNextEdge;
            edges[id].renderableFlags = eEdRenderableFlag;
        }

        /// <summary>
        /// Places the edge at id plus the edge offset and sets the valid size to one past it, so
        /// calls go in increasing ID order. Vertex IDs shift by the vertex offset and link IDs by
        /// the edge offset, while a loop of -1 stays -1. Example: id 3 with an edge offset of 10
        /// lands in slot 13 and sets the valid size to 14.
        /// </summary>
        public void Add(int id, EdElemHeader header, EdEdge edge, EdElemOffset elemOffset)
        {
            int newID = id + elemOffset.eOffset;
            arrayValidSize = newID + 1;
            // Growth is requested when the valid size reaches the array length, not only when it
            // passes it.
            if (arrayValidSize >= edges.Length)
            {
                SetNewSize();
            }

            InitHeader(newID, header.alive);
            if (header.alive)
            {
                edges[newID].v0 = edge.v0 + elemOffset.vOffset;
                edges[newID].v1 = edge.v1 + elemOffset.vOffset;
                edges[newID].loop = edge.loop != -1 ? edge.loop + elemOffset.lOffset : -1;
                edges[newID].v0DLPrevEdge = edge.v0DLPrevEdge + elemOffset.eOffset;
                edges[newID].v0DLNextEdge = edge.v0DLNextEdge + elemOffset.eOffset;
                edges[newID].v1DLPrevEdge = edge.v1DLPrevEdge + elemOffset.eOffset;
                edges[newID].v1DLNextEdge = edge.v1DLNextEdge + elemOffset.eOffset;
                edges[newID].renderableFlags = edge.renderableFlags;
            }
        }

        /// <summary>
        /// Resizes the edge array to the same size as the base pool's headers, keeping old contents
        /// when keepData is true.
        /// </summary>
        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            edges = AllocArray(edges, size, keepData);
        }

        /// <summary>
        /// edge가 해당 flag값 혹은 flag를 포함하고 있는지 확인.
        /// </summary>
        public bool CheckRenderableFlag(int id, EEdRenderableFlag flag)
        {
            // The equality test covers a zero flag: asking for 0 returns true only when the edge
            // has no flags, because any value ANDed with 0 is 0. For a nonzero flag, sharing any
            // one bit is enough.
            EEdRenderableFlag flags = GetRenderableFlags(id);
            return flags == flag || (flags & flag) != 0;
        }

        /// <summary>
        /// Reports whether any alive edge has a nonzero renderable flag value; it scans the whole
        /// array, not just the valid size.
        /// </summary>
        public bool IsUVSeam()
        {
            for (int id = 0; id < edges.Length; id++)
            {
                if (headers[id].alive && edges[id].renderableFlags != 0)
                    return true;
            }
            return false;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV0ID(int id, int v0ID) { edges[id].v0 = v0ID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV0ID(int id) { return edges[id].v0; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV1ID(int id, int v1ID) { edges[id].v1 = v1ID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV1ID(int id) { return edges[id].v1; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetLoopID(int id, int loopID) { edges[id].loop = loopID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetLoopID(int id) { return edges[id].loop; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV0DLPrevEdgeID(int id, int v0DLPrevEdgeID) { edges[id].v0DLPrevEdge = v0DLPrevEdgeID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV0DLPrevEdgeID(int id) { return edges[id].v0DLPrevEdge; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV0DLNextEdgeID(int id, int v0DLNextEdgeID) { edges[id].v0DLNextEdge = v0DLNextEdgeID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV0DLNextEdgeID(int id) { return edges[id].v0DLNextEdge; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV1DLPrevEdgeID(int id, int v1DLPrevEdgeID) { edges[id].v1DLPrevEdge = v1DLPrevEdgeID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV1DLPrevEdgeID(int id) { return edges[id].v1DLPrevEdge; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetV1DLNextEdgeID(int id, int v1DLNextEdgeID) { edges[id].v1DLNextEdge = v1DLNextEdgeID; }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetV1DLNextEdgeID(int id) { return edges[id].v1DLNextEdge; }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public EEdRenderableFlag GetRenderableFlags(int id) { return edges[id].renderableFlags; }
    }
}
