/*
 * Stores one EdCustomNormal per element id, made of a loop id and a quaternion, in an array kept
 * parallel to the header array of the base EdExtraPool. Each entry's key is its loop id, which
 * ties the pool to EdLoopPool as its primary pool. The pool can clone or copy into another pool,
 * apply partial updates, load deserialized entries, append another pool with id offsets, compact
 * away dead entries and remap loop ids. OnAllocHeap resizes the array whenever the base allocates,
 * so array and headers stay the same capacity.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdCustomNormalPool : EdExtraPool, IExtraPoolType, IExtraPool<EdCustomNormal>
    {
        /// <summary>
        /// Indexed by element id; its length is the allocated capacity reported as
        /// ArrayOldCapacity, which can exceed arrayValidSize.
        /// </summary>
        [SerializeField] private EdCustomNormal[] customNormals;
        public EdCustomNormal[] CustomNormals => customNormals;
        protected override int ArrayOldCapacity => customNormals.Length;

        /// <summary>
        /// Loop pool, because each entry's key id is its loopID, as GetKeyID and OnSetKeyID show.
        /// </summary>
        public Type GetPrimaryElemPoolType()
        {
            return typeof(EdLoopPool);
        }

        public Type GetElemType()
        {
            return typeof(EdCustomNormal);
        }

        public override void CloneExtraPool(EdExtraPool destPool)
        {
            base.CloneExtraPool(destPool);
            EdCustomNormalPool edCustomNormalPool = destPool as EdCustomNormalPool;
            // Array.Copy needs the destination array to hold at least customNormals.Length
            // elements.
            Array.Copy(customNormals, edCustomNormalPool.customNormals, customNormals.Length);
        }

        public override void CopyExtraPool(EdExtraPool destPool)
        {
            base.CopyExtraPool(destPool);
            var edCustomNormal = destPool as EdCustomNormalPool;
            Array.Copy(customNormals, edCustomNormal.customNormals, customNormals.Length);
        }

        public void UpdateElement(EdElemHeader header, EdCustomNormal inCustomNormal)
        {
            // Updates the header before writing the slot that header.id selects.
            UpdateExtraElementHeader(header);
            int i = header.id;

            customNormals[i].loopID = inCustomNormal.loopID;
            customNormals[i].customNormal = inCustomNormal.customNormal;
        }

        public override void UpdateElements(PartialPool partialPool)
        {
            base.UpdateElements(partialPool);
            // Only a PartialEdFaceNormalPool supplies entries here; other partial pool types get
            // only the base update.
            PartialEdFaceNormalPool partialFaceNormalPool = partialPool as PartialEdFaceNormalPool;
            if (partialFaceNormalPool != null)
            {
                List<EdElemHeader> partialHeaders = partialFaceNormalPool.partialHeaders;
                for (int i = 0; i < partialHeaders.Count; i++)
                {
                    // partialHeaders[i] and customNormal[i] are paired by position, so both lists
                    // must have the same order and length.
                    int id = partialHeaders[i].id;
                    customNormals[id].loopID = partialFaceNormalPool.customNormal[i].loopID;
                    customNormals[id].customNormal = partialFaceNormalPool.customNormal[i].customNormal;
                }
            }
        }

        internal void Deserialize(int id, int loopID, DataPackV1.Quaternion customNormal)
        {
            // Marks the slot alive before filling it; the cast turns the serialized quaternion
            // into a UnityEngine.Quaternion.
            InitHeader(id, true);
            customNormals[id].loopID = loopID;
            customNormals[id].customNormal = (Quaternion)customNormal;
        }

        protected override int GetKeyID(int extraID)
        {
            return customNormals[extraID].loopID;
        }

        protected override void OnSetKeyID(int extraID, int keyID)
        {
            customNormals[extraID].loopID = keyID;
        }

        public override void Empty()
        {
            base.Empty();
            // Leaves a zero-length array after the base has emptied the headers.
            customNormals = new EdCustomNormal[0];
        }

        public EdCustomNormal Get(int id)
        {
            return customNormals[id];
        }

        /// <summary>
        /// Appends the first arrayValidSize entries of the other pool; for example, with hOffset 10
        /// and lOffset 40, entry 2 with loop 5 lands at index 12 with loopID 45.
        /// </summary>
        public void Join(EdCustomNormalPool pool, EdElemOffset elemOffset)
        {
            for (int i = 0; i < pool.arrayValidSize; i++)
                Add(i, pool.headers[i], pool.customNormals[i], elemOffset);
        }

        public override void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            base.ClearDead(offsetBuffers);
            int lastNewIndex = -1;
            int length = 0;
            // deadOffsets[index] is subtracted from index to give the compacted slot; for alive,
            // dead, alive at 0, 1, 2 with offsets 0 and 1 for the alive ones, they move to 0 and
            // 1.
            int[] deadOffsets = CreateOffsetBufferByDeadElems();
            for (int index = 0; index < arrayValidSize; ++index)
            {
                int deadOffset = deadOffsets[index];
                if (IsAlive(index))
                {
                    Debug.Assert(deadOffset != -1);
                    int newIndex = index - deadOffset;
                    // Kept entries must land in consecutive slots; since newIndex never exceeds
                    // index, the in-place forward copy never overwrites an entry still to be read.
                    Debug.Assert(lastNewIndex == -1 || newIndex - lastNewIndex == 1);
                    customNormals[newIndex] = customNormals[index];
                    // Each kept entry receives offsetBuffers through ApplyOffset after it moves.
                    customNormals[newIndex].ApplyOffset(offsetBuffers);
                    lastNewIndex = newIndex;
                    ++length;
                }
            }

            // Shrinks the array to the number of alive entries, and the base headers are reduced
            // to the same length.
            Array.Resize(ref customNormals, length);
            ClearAndReduceSize(length);
        }

        public override void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            // Loops over the full array capacity and relies on headers being at least that long;
            // only alive entries get their loopID passed through LoopIDMapper.
            for (int i = 0; i < customNormals.Length; i++)
            {
                if (headers[i].alive)
                {
                    customNormals[i].loopID = idMapper.LoopIDMapper[customNormals[i].loopID];
                }
            }

            // Marks the index cache dirty after the ids change.
            SetIndexCacheDirty();
        }


        void Add(int id, EdElemHeader header, EdCustomNormal faceNormal, EdElemOffset elemOffset)
        {
            int index = id + elemOffset.hOffset;
            // arrayValidSize follows the last added index, so Join must add entries in ascending
            // order.
            arrayValidSize = index + 1;
            // Grows when the valid size reaches the current length, which leaves room before the
            // slot is written.
            if (arrayValidSize >= customNormals.Length)
                SetNewSize();
            InitHeader(index, header.alive);
            // Dead entries only get a header; their loop id and rotation are left as they were.
            if (!header.alive)
                return;
            customNormals[index].loopID = faceNormal.loopID + elemOffset.lOffset;
            customNormals[index].customNormal = faceNormal.customNormal;
        }

        protected override void OnAllocHeap(int size, bool keepData)
        {
            // The base allocates first, then the array is resized to the same size, keeping data
            // if keepData is set.
            base.OnAllocHeap(size, keepData);
            customNormals = AllocArray(customNormals, size, keepData);
        }

        public void SetLoopID(int extraID, int loopID)
        {
            // Goes through the base SetKeyID rather than writing loopID directly.
            SetKeyID(extraID, loopID);
        }

        public int GetLoopID(int id)
        {
            return customNormals[id].loopID;
        }

        public void SetNormalRotation(int id, Quaternion customNormal)
        {
            customNormals[id].customNormal = customNormal;
        }

        public Quaternion GetNormalRotation(int id)
        {
            return customNormals[id].customNormal;
        }
    }
}
