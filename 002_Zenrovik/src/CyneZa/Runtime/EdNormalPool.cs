/*
 * Stores per-element normal data in two parallel arrays indexed by element ID: an EdNormal record
 * holding a loop ID, and a Quaternion, on top of the header bookkeeping of EdElemPool. Clone, Join
 * and Add copy entries between pools, ClearDead compacts live entries by per-index offsets, and
 * RemapIDs rewrites loop IDs through a mapper; the resizing paths resize both arrays together.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EdNormalPool : EdElemPool
    {
        [SerializeField]
        private EdNormal[] edNormals;

        [SerializeField]
        private Quaternion[] normals;

        protected override int ArrayOldCapacity { get { return edNormals.Length; } }
        public EdNormal[] EdNormals { get { return edNormals; } }
        public Quaternion[] Normals { get { return normals; } }
        Dictionary<int, int> cacheLoopIndices = new Dictionary<int, int>();

        public void Clone(EdNormalPool destPool)
        {
            // copy headers..
            base.Clone(destPool);
            // raw normals..
            Array.Copy(edNormals, destPool.edNormals, edNormals.Length);
            // normals..
            Array.Copy(normals, destPool.normals, normals.Length);
        }

        /// <summary>
        /// headers[i] and inNormals[i] are paired by position, each is written at the header's id,
        /// and every updated element receives the same quaternion.
        /// </summary>
        public void UpdateElement(List<EdElemHeader> headers, List<EdNormal> inNormals, Quaternion uv)
        {
            UpdateElementHeaders(headers);
            for (int i = 0; i < headers.Count; ++i)
            {
                int id = headers[i].id;
                edNormals[id].loopID = inNormals[i].loopID;
                Normals[id] = uv;
            }
        }

        public EdNormal Get(int id)
        {
            return edNormals[id];
        }

        public override void Empty()
        {
            base.Empty();
            edNormals = new EdNormal[0];
            normals = new Quaternion[0];
        }
        /// <summary>
        /// Each source index goes through Add, which shifts element IDs by uOffset and loop IDs by
        /// lOffset. For example, with uOffset 10 and lOffset 40, source element 3 with loop 5
        /// becomes element 13 with loop 45. Dead entries still get a header, so IDs stay aligned.
        /// </summary>
        public void Join(EdNormalPool pool, EdElemOffset elemOffset)
        {
            for (int i = 0; i < pool.GetArrayLastIndex(); ++i)
            {
                Add(i, pool.headers[i], pool.edNormals[i], pool.Normals[i], elemOffset);
            }
        }

        /// <summary>
        /// A live entry at i moves to i - nBuffer[i], and the asserts require live entries to land
        /// on consecutive slots. For example, live entries at 0 and 2 with offsets 0 and 1 move to
        /// slots 0 and 1, and the arrays shrink to 2.
        /// </summary>
        public void ClearDead(EdElemDeadOffsetBuffers offsetBuffers)
        {
            int prevID = -1;
            int validIndex = 0;
            for (int i = 0; i < arrayValidSize; ++i)
            {
                int vOffset = offsetBuffers.nBuffer[i];
                if (IsAlive(i))
                {
                    Debug.Assert(vOffset != -1);
                    int offsetIndex = i - vOffset;
                    Debug.Assert((prevID == -1) || (offsetIndex - prevID == 1));
                    edNormals[offsetIndex] = edNormals[i];
                    normals[offsetIndex] = normals[i];
                    edNormals[offsetIndex].ApplyOffset(offsetBuffers);
                    prevID = offsetIndex;
                    ++validIndex;
                }
            }

            Array.Resize(ref this.edNormals, validIndex);
            Array.Resize(ref normals, validIndex);
            ClearAndReduceSize(validIndex);
        }

        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            for (int i = 0; i < edNormals.Length; ++i)
            {
                // Dead entries are skipped so their stale loop IDs are never looked up in the
                // mapper.
                if(headers[i].alive)
                {
                    edNormals[i].loopID = idMapper.LoopIDMapper[edNormals[i].loopID];
                }
            }
        }


        public void Add(int id, EdElemHeader header, EdNormal rawNormal, Quaternion uv, EdElemOffset elemOffset)
        {
            int newID = id + elemOffset.uOffset;
            // The valid size follows the last ID added; Join adds in ascending order, so it ends
            // one past the highest ID.
            arrayValidSize = newID + 1;
            if (arrayValidSize >= edNormals.Length)
            {
                SetNewSize();
            }
            InitHeader(newID, header.alive);

            // Only live entries get their loop and quaternion written; a dead slot only gets its
            // header.
            if (header.alive)
            {
                edNormals[newID].loopID = rawNormal.loopID + elemOffset.lOffset;
                Normals[newID] = uv;
            }
        }

        protected override void OnAllocHeap(int size, bool keepData)
        {
            base.OnAllocHeap(size, keepData);
            edNormals = AllocArray(edNormals, size, keepData);
            normals = AllocArray(normals, size, keepData);
        }

        public void SetNormal(int id, Quaternion uv)
        {
            normals[id] = uv;
        }

        public Quaternion GetNormal(int id)
        {
            return normals[id];
        }

        public void SetLoopID(int id, int loopID)
        {
            edNormals[id].loopID = loopID;
        }

        public int GetLoopID(int id)
        {
            return edNormals[id].loopID;
        }

    }
}
