/*
 * An extra element pool that stores one EdHotspot per slot (a face id plus a byte of UV-channel
 * bits), kept in step with the base pool's headers. The face id serves as each entry's key id.
 * Entries arrive through UpdateElement, UpdateElements, Deserialize and Join. ClearDead compacts
 * alive entries to the front, and RemapIDs rewrites face ids through a mapper.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdHotspotPool : EdExtraPool, IExtraPoolType, IExtraPool<EdHotspot>
    {
        /// <summary>
        /// Indexed by extra element id, the same index as the base headers. Its length is the
        /// allocated capacity, which can exceed arrayValidSize.
        /// </summary>
        [SerializeField] private EdHotspot[] faceHotspot;

        public EdHotspot[] FaceHotspot
        {
            get => faceHotspot;
        }

        protected override int ArrayOldCapacity
        {
            get { return faceHotspot.Length; }
        }

        /// <summary>
        /// Ties this pool to the face pool as its primary element pool.
        /// </summary>
        public Type GetPrimaryElemPoolType()
        {
            return typeof(EdFacePool);
        }

        public Type GetElemType()
        {
            return typeof(EdHotspot);
        }

        public override void CloneExtraPool(EdExtraPool destPool)
        {
            base.CloneExtraPool(destPool);

            EdHotspotPool typedDestPool = destPool as EdHotspotPool;
            // The whole array is copied into the destination's array, so that array must be at
            // least this long. destPool must be an EdHotspotPool, because the as-cast gives null
            // for any other type and Array.Copy then throws.
            Array.Copy(faceHotspot, typedDestPool.faceHotspot, faceHotspot.Length);
        }

        public override void CopyExtraPool(EdExtraPool destPool)
        {
            base.CopyExtraPool(destPool);

            EdHotspotPool typedDestPool = destPool as EdHotspotPool;
            Array.Copy(faceHotspot, typedDestPool.faceHotspot, faceHotspot.Length);
        }

        public void UpdateElement(EdElemHeader header, EdHotspot inFaceHotspot)
        {
            // After the base header update, only faceID and uvChannel are copied into the slot
            // named by header.id.
            UpdateExtraElementHeader(header);
            int traceID = header.id;
            faceHotspot[traceID].faceID = inFaceHotspot.faceID;
            faceHotspot[traceID].uvChannel = inFaceHotspot.uvChannel;
        }

        /// <summary>
        /// headers and inFaceHotspot are paired by position, so inFaceHotspot needs at least
        /// headers.Count entries.
        /// </summary>
        public void UpdateElement(List<EdElemHeader> headers, List<EdHotspot> inFaceHotspot)
        {
            UpdateExtraElementHeaders(headers);
            for (int j = 0; j < headers.Count; j++)
            {
                int traceID = headers[j].id;
                faceHotspot[traceID].faceID = inFaceHotspot[j].faceID;
                faceHotspot[traceID].uvChannel = inFaceHotspot[j].uvChannel;
            }
        }

        public override void UpdateElements(PartialPool partialPool)
        {
            base.UpdateElements(partialPool);
            PartialEdHotspotPool partialPoolExtension = partialPool as PartialEdHotspotPool;

            // A partial pool of any other type gets only the base update.
            if (partialPoolExtension != null)
            {
                var headers = partialPoolExtension.partialHeaders;
                for (int i = 0; i < headers.Count; i++)
                {
                    int traceID = headers[i].id;
                    faceHotspot[traceID].faceID = partialPoolExtension.faceHotspots[i].faceID;
                    faceHotspot[traceID].uvChannel = partialPoolExtension.faceHotspots[i].uvChannel;
                }
            }
        }

        internal void Deserialize(int id, EdHotspot faceHotspot)
        {
            // The slot is marked alive before the value is stored; id must lie inside the
            // allocated array.
            InitHeader(id, true);
            this.faceHotspot[id] = faceHotspot;
        }

        internal void Deserialize(int id, int faceID, byte uvChannel)
        {
            InitHeader(id, true);
            faceHotspot[id].faceID = faceID;
            faceHotspot[id].uvChannel = uvChannel;
        }

        /// <summary>
        /// This override and OnSetKeyID make the face id the key id that the base pool reads and
        /// writes. SetFaceID goes through SetKeyID to reach OnSetKeyID.
        /// </summary>
        protected override int GetKeyID(int extraID)
        {
            return faceHotspot[extraID].faceID;
        }

        protected override void OnSetKeyID(int extraID, int keyID)
        {
            faceHotspot[extraID].faceID = keyID;
        }

        public override void Empty()
        {
            base.Empty();
            // The array drops to length zero, so capacity must be allocated again before any new
            // writes.
            faceHotspot = new EdHotspot[0];
        }

        public EdHotspot Get(int id)
        {
            return faceHotspot[id];
        }

        public void Set(int id, EdHotspot EdHotspot)
        {
            faceHotspot[id] = EdHotspot;
        }

        /// <summary>
        /// Every slot below pool.arrayValidSize is added, dead ones included, shifted by
        /// elemOffset.hOffset. Face ids of alive entries are shifted by fOffset. For example, with
        /// hOffset 10 and fOffset 4, source slot 2 holding face 7 lands in slot 12 holding face 11.
        /// </summary>
        public void Join(EdHotspotPool pool, EdElemOffset elemOffset)
        {
            for (int i = 0; i < pool.arrayValidSize; i++)
            {
                Add(i, pool.headers[i], pool.faceHotspot[i], elemOffset);
            }
        }

        public override void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            base.ClearDead(offsetBuffers);
            //Now compact the pool in place
            int newIndex = -1;
            int newValidSize = 0;

            // offsetBuffer gives each slot the shift to apply, so alive slot i moves to i -
            // offset. For example, with slot 0 alive, 1 dead and 2 alive, slot 2 moves to 1. The
            // asserts check that alive slots land contiguously, each one past the previous.
            int[] offsetBuffer = CreateOffsetBufferByDeadElems();

            for (int i = 0; i < arrayValidSize; i++)
            {
                int curOffset = offsetBuffer[i];
                if (IsAlive(i))
                {
                    Debug.Assert(curOffset != -1);
                    int newID = i - curOffset;
                    Debug.Assert(newIndex == -1 || newID - newIndex == 1);
                    faceHotspot[newID] = faceHotspot[i];
                    // ApplyOffset adjusts the moved entry using the mesh-wide dead offsets.
                    faceHotspot[newID].ApplyOffset(offsetBuffers);
                    
                    newIndex = newID;
                    newValidSize += 1;
                }
            }
            // The array is trimmed to the alive count first, and then the base pool shrinks its
            // own state to the same size.
            Array.Resize(ref faceHotspot, newValidSize);

            ClearAndReduceSize(newValidSize);
        }

        public override void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            // The loop runs over the full array length, including capacity beyond arrayValidSize,
            // so headers must be at least that long. Only alive entries have their face id mapped.
            for(int i = 0; i < faceHotspot.Length; i++)
            {
                if(headers[i].alive == true)
                {
                    faceHotspot[i].faceID = idMapper.FaceIDMapper[faceHotspot[i].faceID];
                }
            }
            // The key ids changed, so the index cache is marked dirty.
            SetIndexCacheDirty();
        }

        private void Add(int id, EdElemHeader header, EdHotspot faceUVParam, EdElemOffset elemOffset)
        {
            int index = id + elemOffset.hOffset;

            // arrayValidSize becomes one past the target slot, so adds must come in increasing
            // order, as Join does. The array grows through SetNewSize once that value reaches the
            // array length.
            arrayValidSize = index + 1;

            if (arrayValidSize >= faceHotspot.Length)
            {
                SetNewSize();
            }

            InitHeader(index, header.alive);

            // A dead header leaves whatever hotspot data the slot already held.
            if(header.alive == true) {
                faceHotspot[index].faceID = faceUVParam.faceID + elemOffset.fOffset;
                faceHotspot[index].uvChannel = faceUVParam.uvChannel;
            }
        }

        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            this.faceHotspot = this.AllocArray(this.faceHotspot, size, keepData);
        }

        public void SetFaceID(int extraID, int faceID)
        {
            SetKeyID(extraID, faceID);
        }

        public int GetFaceID(int id)
        {
            return faceHotspot[id].faceID;
        }

        /// <summary>
        /// uvChannel is a bit mask where channel n is bit 1 &lt;&lt; n, so enabling channels 0 and
        /// 2 gives 5. Only channels 0 to 7 fit in the byte.
        /// </summary>
        public void SetUVChannel(int id, int uvChannel, bool channelEnable)
        {
            if (channelEnable)
            {
                faceHotspot[id].uvChannel |= ((byte)(1 << uvChannel));
            }
            else
            {
                faceHotspot[id].uvChannel &= ((byte)~(1 << uvChannel));
            }
        }

        public bool GetUVChannel(int id, int uvChannel)
        {
            return (faceHotspot[id].uvChannel & ((byte) (1 << uvChannel))) != 0;
        }
    }
}
