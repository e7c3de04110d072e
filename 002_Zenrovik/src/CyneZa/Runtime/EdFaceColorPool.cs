/*
 * Keeps a color record (face ID plus Color32) for faces in an extra pool tied to the face pool,
 * with headers and growth handled by the EdExtraPool base. Each override calls the base first,
 * then applies the same change to faceColors. That array is indexed by element ID in step with the
 * base headers. An element's key is its face ID, which ClearDead, RemapIDs and Join rewrite when
 * face IDs move.
 */
using System;
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime.DataPackV1;
using Color32 = UnityEngine.Color32;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdFaceColorPool : EdExtraPool, IExtraPoolType, IExtraPool<EdFaceColor>
    {
        public EdFaceColor[] FaceColors => faceColors;

        protected override int ArrayOldCapacity => faceColors.Length;

        [UnityEngine.SerializeField]
        private EdFaceColor[] faceColors;

        public System.Type GetPrimaryElemPoolType()
        {
            return typeof(EdFacePool);
        }

        public System.Type GetElemType()
        {
            return typeof(EdFaceColor);
        }

        override public void CloneExtraPool(EdExtraPool destPool)
        {
            base.CloneExtraPool(destPool);
            var dest = destPool as EdFaceColorPool;
            // Array.Copy copies faceColors.Length entries, so destPool must be an EdFaceColorPool
            // whose array is at least that long.
            System.Array.Copy(faceColors, dest.faceColors, faceColors.Length);
        }

        override public void CopyExtraPool(EdExtraPool destPool)
        {
            base.CopyExtraPool(destPool);
            var dest = destPool as EdFaceColorPool;
            System.Array.Copy(faceColors, dest.faceColors, faceColors.Length);
        }

        public void UpdateElement(EdElemHeader header, EdFaceColor inFaceColor)
        {
            UpdateExtraElementHeader(header);
            int id = header.id;
            faceColors[id].faceID = inFaceColor.faceID;
            faceColors[id].color32 = inFaceColor.color32;
        }

        /// <summary>
        /// headers and inFaceColors are parallel lists matched by index, so inFaceColors needs at
        /// least headers.Count entries.
        /// </summary>
        public void UpdateElement(List<EdElemHeader> headers, List<EdFaceColor> inFaceColors)
        {
            UpdateExtraElementHeaders(headers);
            for (int i = 0; i < headers.Count; ++i)
            {
                int id = headers[i].id;
                faceColors[id].faceID = inFaceColors[i].faceID;
                faceColors[id].color32 = inFaceColors[i].color32;
            }
        }

        override public void UpdateElements(PartialPool partialPool)
        {
            base.UpdateElements(partialPool);
            // Only a PartialEdFaceColorPool carries color data; any other partial pool gets just
            // the base update.
            var eFaceVertexPool = partialPool as PartialEdFaceColorPool;
            if (eFaceVertexPool != null)
            {
                var headers = eFaceVertexPool.partialHeaders;
                for (int i = 0; i < headers.Count; ++i)
                {
                    int id = headers[i].id;
                    faceColors[id].faceID = eFaceVertexPool.faceColors[i].faceID;
                    faceColors[id].color32 = eFaceVertexPool.faceColors[i].color32;
                }
            }
        }

        internal void Deserialize(int id, int faceID, DataPackV1.Color32 color32)
        {
            InitHeader(id, true);
            faceColors[id].faceID = faceID;
                        // Explicit conversion from the data-pack color type to Unity's Color32.
                        faceColors[id].color32 = (Color32)color32;
        }

        /// <summary>
        /// The face ID is the key linking each color entry to its face.
        /// </summary>
        override protected int GetKeyID(int extraID)
        {
            return faceColors[extraID].faceID;
        }

        override protected void OnSetKeyID(int extraID, int keyID)
        {
            faceColors[extraID].faceID = keyID;
        }

        public override void Empty()
        {
            base.Empty();
            faceColors = new EdFaceColor[0];
        }

        public EdFaceColor Get(int id)
        {
            return faceColors[id];
        }

        /// <summary>
        /// Join memory for face color pool.
        /// - Assume the pool to join the this pool.
        /// </summary>
        public void Join(EdFaceColorPool pool, EdElemOffset elemOffset)
        {
            // Appends every entry below pool.arrayValidSize, dead ones included, so the joined
            // pool's IDs shift by hOffset and its face IDs by fOffset.
            for (int i = 0; i < pool.arrayValidSize; ++i)
            {
                Add(i, pool.headers[i], pool.faceColors[i], elemOffset);
            }
        }

        override public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            base.ClearDead(offsetBuffers);

            int prevID = -1;
            int arrayNewSize = 0;

            // in order to apply offset
            int[] offsetBuffer = CreateOffsetBufferByDeadElems();

            // Compacts alive entries toward the front: each moves to i minus its offsetBuffer
            // value. The assertion requires consecutive alive entries to land in consecutive
            // slots. Example: alive, dead, alive with offsets 0 and 1 for the alive ones puts them
            // at 0 and 1. Each moved entry then has offsetBuffers applied through ApplyOffset.
            for (int i = 0; i < arrayValidSize; ++i)
            {
                int dltID = offsetBuffer[i];
                if (IsAlive(i))
                {
                    UnityEngine.Debug.Assert(dltID != -1);
                    int newId = i - dltID;
                    UnityEngine.Debug.Assert(prevID == -1 || (newId - prevID == 1));
                    faceColors[newId] = faceColors[i];

                    // apply offset
                    faceColors[newId].ApplyOffset(offsetBuffers);

                    prevID = newId;
                    ++arrayNewSize;
                }
            }

            // The array shrinks to the alive count, and the base size is reduced to match.
            Array.Resize(ref faceColors, arrayNewSize);
            ClearAndReduceSize(arrayNewSize);
        }

        public override void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            // Only alive entries are looked up in FaceIDMapper, and dead ones keep their old face
            // IDs; the loop bound is faceColors.Length, so headers must be at least that long. The
            // index cache is flagged dirty afterwards because keys may have changed.
            for (int i = 0; i < faceColors.Length; i++)
            {
                if (headers[i].alive)
                {
                    faceColors[i].faceID = idMapper.FaceIDMapper[faceColors[i].faceID];
                }
            }
            SetIndexCacheDirty();
        }

        private void Add(int id, EdElemHeader header, EdFaceColor edgeSeam, EdElemOffset elemOffset)
        {
            // Example: with hOffset 10, joined entry 0 lands at 10 and arrayValidSize becomes 11,
            // and a face ID of 3 with fOffset 5 is stored as 8. SetNewSize runs before the write
            // once the valid size reaches the array length. Dead entries get a header but no data.
            int entity_id = id + elemOffset.hOffset;
            arrayValidSize = entity_id + 1;
            if (arrayValidSize >= faceColors.Length)
            {
                SetNewSize();
            }

            InitHeader(entity_id, header.alive);
            if (header.alive)
            {
                faceColors[entity_id].faceID = edgeSeam.faceID + elemOffset.fOffset;
                faceColors[entity_id].color32 = edgeSeam.color32;
            }
        }

        override protected void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            faceColors = AllocArray<EdFaceColor>(faceColors, size, keepData);
        }

        public void SetFaceID(int extraID, int faceID)
        {
            // Goes through the base SetKeyID rather than writing the field directly, unlike
            // SetColor.
            SetKeyID(extraID, faceID);
        }

        public int GetFaceID(int id)
        {
            return faceColors[id].faceID;
        }

        public void SetColor(int id, Color32 color32)
        {
            faceColors[id].color32 = color32;
        }

        public Color32 GetColor(int id)
        {
            return faceColors[id].color32;
        }
    }
}
