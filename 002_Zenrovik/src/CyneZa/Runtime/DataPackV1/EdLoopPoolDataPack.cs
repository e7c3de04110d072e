/*
 * Packs a dense loop pool as one int array per link field plus flattened multi-UV IDs, and
 * restores it in a fixed order. On write, the enabled channels among 1 to 7 are listed in
 * multiUVChannels, and their per-loop UV IDs are stored channel by channel. On read, the pool is
 * emptied, the channels are enabled, the heap is allocated, and then links and multi-UV IDs are
 * filled by index.
 */
using System.Collections.Generic;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct EdLoopPoolDataPack
    {
        [Key(0)] public int[] vertex;
        [Key(1)] public int[] edge;
        [Key(2)] public int[] face;
        [Key(3)] public int[] uv;
        [Key(4)] public int[] faceHole; // 起始值是-1 Invalid，如果Face有Hole，则会被重新赋值
        [Key(5)] public int[] radialPrev;
        [Key(6)] public int[] radialNext;
        [Key(7)] public int[] loopPrev;
        [Key(8)] public int[] loopNext;
        // multi uv
        [Key(9)] public int[] multiUVChannels;
        [Key(10)] public int[] multiUVIDs;

        public void Serialize(EdLoopPool loopPool)
        {
            // The assert requires a dense pool, so index i runs over every live loop.
            UnityEngine.Debug.Assert(loopPool.GetAliveElemCount() == loopPool.GetArrayLastIndex());
            int alivedElemCount = loopPool.GetAliveElemCount();
            vertex = new int[alivedElemCount];
            edge = new int[alivedElemCount];
            face = new int[alivedElemCount];
            uv = new int[alivedElemCount];
            faceHole = new int[alivedElemCount];
            radialPrev = new int[alivedElemCount];
            radialNext = new int[alivedElemCount];
            loopPrev = new int[alivedElemCount];
            loopNext = new int[alivedElemCount];

            // multi uv
            List<int> channels = new List<int>();
            // Channel 0 is not probed here; only channels 1 to 7 can appear in the list.
            for (int i = 1; i < 8; ++i)
            {
                if (loopPool.GetMultiUVEnabled(i))
                {
                    channels.Add(i);
                }
            }
            multiUVChannels = channels.ToArray();
            // With 2 enabled channels and 3 loops, this holds 6 IDs.
            multiUVIDs = new int[multiUVChannels.Length * alivedElemCount];

            for (int i = 0; i < alivedElemCount; ++i)
            {
                vertex[i] = loopPool.GetVertexID(i);
                edge[i] = loopPool.GetEdgeID(i);
                face[i] = loopPool.GetFaceID(i);
                uv[i] = loopPool.GetUVID(i);
                faceHole[i] = loopPool.GetFaceHoleID(i);
                radialPrev[i] = loopPool.GetRadialPrevID(i);
                radialNext[i] = loopPool.GetRadialNextID(i);
                loopPrev[i] = loopPool.GetLoopPrevID(i);
                loopNext[i] = loopPool.GetLoopNextID(i);

                //Serialize MultiUV
                for (int j = 0; j < multiUVChannels.Length; ++j)
                {
                    // The layout is channel-major: channel position j and loop i sit at j*count+i,
                    // so channel position 1, loop 2, with 3 loops, is at index 5.
                    multiUVIDs[j * alivedElemCount + i] = loopPool.GetMultiUVChannelUVID(i, multiUVChannels[j]);
                }
            }
        }
        internal void Deserialize(EdLoopPool loopPool)
        {
            // All nine link arrays must share one length, the loop count.
            UnityEngine.Debug.Assert(vertex.Length == edge.Length);
            UnityEngine.Debug.Assert(vertex.Length == face.Length);
            UnityEngine.Debug.Assert(vertex.Length == uv.Length);
            UnityEngine.Debug.Assert(vertex.Length == faceHole.Length);
            UnityEngine.Debug.Assert(vertex.Length == radialPrev.Length);
            UnityEngine.Debug.Assert(vertex.Length == radialNext.Length);
            UnityEngine.Debug.Assert(vertex.Length == loopPrev.Length);
            UnityEngine.Debug.Assert(vertex.Length == loopNext.Length);

            int alivedElemCount = vertex.Length;
            loopPool.Empty();

            // A null channel list restores no multi-UV data.
            if(multiUVChannels!=null)
            {
                //Before AllocHeap,need to initialize multiUV
                for (int i = 0; i < multiUVChannels.Length; ++i)
                {
                    loopPool.SetMultiUVEnable(multiUVChannels[i], true);
                }
            }

            loopPool.AllocHeap(alivedElemCount, true);

            for (int i = 0; i < alivedElemCount; ++i)
            {
                // Each call writes every link of loop i into slot i of the freshly allocated heap.
                loopPool.Deserialize(i, vertex[i], edge[i], face[i], uv[i], faceHole[i], radialPrev[i], radialNext[i], loopPrev[i], loopNext[i]);
            }

            //Deserialize MultiUV
            if (multiUVChannels != null)
            {
                // This read mirrors the write layout, taking the ID for channel position i and
                // loop j from i*count+j.
                for (int i = 0; i < multiUVChannels.Length; ++i)
                {
                    for (int j = 0; j < alivedElemCount; ++j)
                    {
                        loopPool.SetMultiUVChannelUVID(j, multiUVIDs[i * alivedElemCount + j], multiUVChannels[i]);
                    }
                }
            }
        }
    }
}
