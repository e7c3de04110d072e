/*
 * Packs a hotspot pool as one face ID and one UV channel per face hotspot. GetPoolType names
 * EdHotspotPool as the pool type this pack handles, and both methods cast the generic extra pool
 * to it.
 */
using System;
using Zenrovik.CyneZa.Runtime.MessagePack;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public class EdHotspotPoolDataPack : EdExtraPoolDataPack
    {
        [Key(0)] public int[] faceIDs;
        [Key(1)] public byte[] hotspotChannelData;

        public override Type GetPoolType()
            => typeof(EdHotspotPool);

        public override void Serialize(EdExtraPool pool)
        {
            Debug.Assert(pool.GetAliveElemCount() == pool.GetArrayLastIndex());
            var hpool = (EdHotspotPool)pool;
            var count = hpool.GetAliveElemCount();
            this.faceIDs = new int[count];
            this.hotspotChannelData = new byte[count];
            for (var i = 0; i < count; i++)
            {
                this.faceIDs[i] = hpool.FaceHotspot[i].faceID;
                // The channel is narrowed to a byte, so only channels 0 to 255 survive a round
                // trip.
                this.hotspotChannelData[i] = (byte)hpool.FaceHotspot[i].uvChannel;
            }
        }
        public override void Deserialize(EdExtraPool pool)
        {
            var hpool = (EdHotspotPool)pool;
            Debug.Assert(this.faceIDs.Length == this.hotspotChannelData.Length);
            var count = this.faceIDs.Length;
            // Empties the pool and allocates one slot per stored entry, then writes each entry at
            // its own index.
            hpool.Empty();
            hpool.AllocHeap(count, true);
            for (var i = 0; i < count; i++)
            {
                hpool.Deserialize(i, this.faceIDs[i], this.hotspotChannelData[i]);
            }
        }
    }
}
