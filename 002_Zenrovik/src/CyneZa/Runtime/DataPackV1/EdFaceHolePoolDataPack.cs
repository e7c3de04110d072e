/*
 * Stores a face hole pool as four parallel int arrays with one entry per hole: its face, its entry
 * loop, and the next and previous hole IDs that chain holes together. Deserialize empties the
 * pool, allocates exactly that many slots and writes each hole back at the same index, so the
 * stored IDs keep referring to the same elements.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct EdFaceHolePoolDataPack
    {
        [Key(0)]
        public int[] face;
        [Key(1)]
        public int[] entryLoop;
        [Key(2)]
        public int[] nextHole;
        [Key(3)]
        public int[] prevHole;

        public void Serialize(EdFaceHolePool faceHolePool)
        {
            // Requires a pool without dead slots: the alive count must equal the last array index,
            // so that indices 0 to count-1 are exactly the live holes.
            Debug.Assert(faceHolePool.GetAliveElemCount() == faceHolePool.GetArrayLastIndex());
            var count = faceHolePool.GetAliveElemCount();
            this.face = new int[count];
            this.entryLoop = new int[count];
            this.nextHole = new int[count];
            this.prevHole = new int[count];
            for (var i = 0; i < count; ++i)
            {
                this.face[i] = faceHolePool.GetFaceID(i);
                this.entryLoop[i] = faceHolePool.GetEntryLoopID(i);
                this.nextHole[i] = faceHolePool.GetNextHoleID(i);
                this.prevHole[i] = faceHolePool.GetPrevHoleID(i);
            }
        }

        internal void Deserialize(EdFaceHolePool faceHolePool)
        {
            Debug.Assert(this.face.Length == this.entryLoop.Length);
            Debug.Assert(this.face.Length == this.nextHole.Length);
            Debug.Assert(this.face.Length == this.prevHole.Length);
            var count = this.face.Length;
            faceHolePool.Empty();
            faceHolePool.AllocHeap(count, true);
            for (var i = 0; i < count; ++i)
            {
                faceHolePool.Deserialize(i, this.face[i], this.entryLoop[i], this.nextHole[i], this.prevHole[i]);
            }
        }
    }
}
