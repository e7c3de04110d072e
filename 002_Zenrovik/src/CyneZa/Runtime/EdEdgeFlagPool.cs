/*
 * Keeps one EdEdgeFlag, an edge ID plus a set of EdgeFlag bits, for each slot of an extra pool
 * whose headers, alive states and sizes the base class EdExtraPool handles. The edge ID serves as
 * the slot's key ID, read by GetKeyID and written by OnSetKeyID. Growth, joining, compaction and
 * ID remapping each also update edgeFlags, so that its slots stay aligned with the base headers.
 */
using MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Edge ID와 EdEdgeFlag 하나로 묶을 수 있음
    /// </summary>
    [System.Serializable]
    public class EdEdgeFlagPool : EdExtraPool, IExtraPoolType, IExtraPool<EdEdgeFlag>
    {
        /// <summary>
        /// Indexed by extra ID, the same index as headers. Its length is the allocated capacity,
        /// not arrayValidSize.
        /// </summary>
        [SerializeField] private EdEdgeFlag[] edgeFlags;
        public EdEdgeFlag[] EdgeFlags
        {
            get { return edgeFlags; }
        }

        protected override int ArrayOldCapacity
        {
            get { return edgeFlags.Length; }
        }

        public System.Type GetPrimaryElemPoolType()
        {
            return typeof(EdEdgePool);
        }

        public System.Type GetElemType()
        {
            return typeof(EdEdgeFlag);
        }
        
        public override void CloneExtraPool(EdExtraPool destPool)
        {
            base.CloneExtraPool(destPool);
            EdEdgeFlagPool dest = destPool as EdEdgeFlagPool;
            // Array.Copy needs dest.edgeFlags to hold at least edgeFlags.Length entries, and
            // destPool must be an EdEdgeFlagPool, or the copy throws.
            System.Array.Copy(edgeFlags, dest.edgeFlags, edgeFlags.Length);
        }

        public override void CopyExtraPool(EdExtraPool destPool)
        {
            base.CopyExtraPool(destPool);
            EdEdgeFlagPool dest = destPool as EdEdgeFlagPool;
            // Copies the same elements as CloneExtraPool, after the base copy step.
            System.Array.Copy(edgeFlags, dest.edgeFlags, edgeFlags.Length);
        }

        public void UpdateElement(EdElemHeader header, EdEdgeFlag data)
        {
            // The header is updated first, and then both fields of the slot are overwritten.
            UpdateExtraElementHeader(header);
            int id = header.id;
            edgeFlags[id].edgeID = data.edgeID;
            edgeFlags[id].edgeFlag = data.edgeFlag;
        }

        public override void UpdateElements(PartialPool partialPool)
        {
            base.UpdateElements(partialPool);
            // Only a PartialEdEdgeSeamPool carries edge data; for other partial pools only the
            // base update runs. partialHeaders[i] and edgeSeams[i] are matched by position.
            PartialEdEdgeSeamPool seamPartialPool = partialPool as PartialEdEdgeSeamPool;
            if (seamPartialPool != null)
            {
                var seamPartialHeaders = seamPartialPool.partialHeaders;
                for (int i = 0; i < seamPartialHeaders.Count; ++i)
                {
                    int id = seamPartialHeaders[i].id;
                    edgeFlags[id].edgeID = seamPartialPool.edgeSeams[i].edgeID;
                    edgeFlags[id].edgeFlag = seamPartialPool.edgeSeams[i].edgeFlag;                    
                }
            }
        }
        
        internal void Deserialize(int id, int edgeID, EdgeFlag edgeSeamFlag)
        {
            // The slot is marked alive before it is filled.
            InitHeader(id, true);
            edgeFlags[id].edgeID = edgeID;
            edgeFlags[id].edgeFlag = edgeSeamFlag;
        }

        protected override int GetKeyID(int extraID)
        {
            return edgeFlags[extraID].edgeID;
        }

        protected override void OnSetKeyID(int extraID, int keyID)
        {
            edgeFlags[extraID].edgeID = keyID;
        }

        public override void Empty()
        {
            base.Empty();
            edgeFlags = new EdEdgeFlag[0];
        }

        public EdEdgeFlag Get(int id)
        {
            return edgeFlags[id];
        }

        /// <summary>
        /// Copies every slot below pool.arrayValidSize, dead ones included, so slot positions shift
        /// uniformly by elemOffset.hOffset; Add also shifts edge IDs by eOffset.
        /// </summary>
        public void Join(EdEdgeFlagPool pool, EdElemOffset elemOffset)
        {
            // dead element도 같이 Join
            for (int i = 0; i < pool.arrayValidSize; ++i)
            {
                Add(i, pool.headers[i], pool.edgeFlags[i], elemOffset);
            }
        }

        public override void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            // After the base step, each alive slot moves to its id minus its entry in the
            // dead-offset buffer, so alive slot 5 with offset 2 moves to 3. The assertion requires
            // alive slots to land on consecutive IDs.
            base.ClearDead(offsetBuffers);
            int prevID = -1, aliveCount = 0;
            int[] deadOffsetBuffer = CreateOffsetBufferByDeadElems();

            for (int id = 0; id < arrayValidSize; ++id)
            {
                int deadOffset = deadOffsetBuffer[id];
                if (IsAlive(id))
                {
                    Debug.Assert(deadOffset != -1);
                    int newID = id - deadOffset;
                    Debug.Assert(prevID == -1 || newID - prevID == 1);
                    // assign new id
                    edgeFlags[newID] = edgeFlags[id];
                    edgeFlags[newID].ApplyOffset(offsetBuffers);
                    prevID = newID;
                    aliveCount++;
                }
            }
            // Both the array and the base headers are cut down to the alive count.
            System.Array.Resize(ref edgeFlags, aliveCount);
            ClearAndReduceSize(aliveCount);
        }

        public override void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            // Loops over the allocated length, but only alive slots get their edge ID translated
            // through EdgeIDMapper. The index cache is marked dirty afterward because key IDs
            // changed.
            for (int id = 0; id < edgeFlags.Length; ++id)
            {
                if (headers[id].alive)
                {
                    edgeFlags[id].edgeID = idMapper.EdgeIDMapper[edgeFlags[id].edgeID];
                }
            }
            SetIndexCacheDirty();
        }

        private void Add(int id, EdElemHeader header, EdEdgeFlag edgeSeam, EdElemOffset elemOffset)
        {
            // The slot lands at id + hOffset, and arrayValidSize becomes that slot plus one, so
            // calls must come in rising id order, as Join makes them. A dead slot gets a header,
            // but its edge data is not written.
            int newID = id + elemOffset.hOffset;
            this.arrayValidSize = newID + 1;
            if (arrayValidSize >= edgeFlags.Length)
            {
                SetNewSize();
            }
            InitHeader(newID, header.alive);
            if (header.alive)
            {
                edgeFlags[newID].edgeID = edgeSeam.edgeID + elemOffset.eOffset;
                edgeFlags[newID].edgeFlag = edgeSeam.edgeFlag;
            }
        }

        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            // edgeFlags is reallocated at the same size whenever the base storage is.
            this.edgeFlags = AllocArray(edgeFlags, size, keepData);
        }

        public void SetEdgeID(int extraID, int edgeID)
        {
            // Unlike SetFlag, this goes through the base SetKeyID rather than writing the field
            // directly.
            SetKeyID(extraID, edgeID);
        }

        public int GetEdgeID(int id)
        {
            return edgeFlags[id].edgeID;
        }

        public void SetFlag(int id, EdgeFlag flag)
        {
            edgeFlags[id].edgeFlag = flag;
        }

        /// <summary>
        /// MarkFlag and UnmarkFlag change only the given bits, while SetFlag replaces all of them.
        /// </summary>
        public void MarkFlag(int id, EdgeFlag flag)
        {
            edgeFlags[id].edgeFlag |= flag;
        }

        public void UnmarkFlag(int id, EdgeFlag flag)
        {
            edgeFlags[id].edgeFlag &= ~flag;
        }

        public EdgeFlag GetFlag(int id)
        {
            return edgeFlags[id].edgeFlag;
        }

        /// <summary>
        /// True when any of the given bits is set, not only when all of them are.
        /// </summary>
        public bool CheckFlag(int id, EdgeFlag flag)
        {
            return (edgeFlags[id].edgeFlag & flag) != 0;
        }
    }
}
