/*
 * Stores a face pool as parallel per-face arrays of entry loop, entry hole, renderable flags,
 * smoothing mask and material ID, indexed by face ID. Deserialize empties the pool, allocates one
 * slot per stored face and writes each face back at its own index, so IDs held elsewhere stay
 * valid.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct EdFacePoolDataPack
    {
        [Key(0)]
        public int[] entryLoop;
        [Key(1)]
        public int[] entryHole;
        [Key(2)]
        public EEdRenderableFlag[] renderableFlags;
        [Key(3)]
        public int[] smoothingMask;
        /// <summary>
        /// Key 4 is not used, so matID is read and written at key 5; keys must stay fixed for
        /// already stored data to load.
        /// </summary>
        [Key(5)]
        public int[] matID;

        public void Serialize(EdFacePool facePool)
        {
            // Uses the same compaction precondition as the other pools: the alive count must equal
            // the last array index, so face i is slot i.
            Debug.Assert(facePool.GetAliveElemCount() == facePool.GetArrayLastIndex());
            var count = facePool.GetAliveElemCount();
            this.entryLoop = new int[count];
            this.entryHole = new int[count];
            this.renderableFlags = new EEdRenderableFlag[count];
            this.smoothingMask = new int[count];
            this.matID = new int[count];
            for (var i = 0; i < count; i++)
            {
                this.entryLoop[i] = facePool.GetEntryLoopID(i);
                this.entryHole[i] = facePool.GetEntryHoleID(i);
                this.renderableFlags[i] = facePool.Get(i).renderableFlags;
                this.smoothingMask[i] = facePool.GetSmoothingMask(i);
                this.matID[i] = facePool.GetMatID(i);
            }
        }

        internal void Deserialize(EdFacePool facePool)
        {
            Debug.Assert(this.entryLoop.Length == this.entryHole.Length);
            Debug.Assert(this.entryLoop.Length == this.renderableFlags.Length);
            var count = this.entryLoop.Length;
            facePool.Empty();
            facePool.AllocHeap(count, true);
            for (var i = 0; i < count; i++)
            {
                facePool.Deserialize(i, this.entryLoop[i], this.entryHole[i],
                    this.renderableFlags[i], this.smoothingMask[i], this.matID[i]);
            }
        }
    }
}
