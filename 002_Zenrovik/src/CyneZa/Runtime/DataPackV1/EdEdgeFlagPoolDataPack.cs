/*
 * Stores an edge-flag pool as two parallel arrays, where index i pairs an edge ID with its flag,
 * and rebuilds the pool from them slot by slot.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;
using System;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public class EdEdgeFlagPoolDataPack : EdExtraPoolDataPack
    {
        [Key(0)] public int[] edgeIDs;
        [Key(1)] public EdgeFlag[] edgeFlags;
        public override Type GetPoolType()
        {
            return typeof(EdEdgeFlagPool);
        }
        public override void Serialize(EdExtraPool pool)
        {
            // The pool must be dense, with no dead slots below its last index, so slots 0 to
            // count-1 are all live.
            UnityEngine.Debug.Assert(pool.GetAliveElemCount() == pool.GetArrayLastIndex());

            EdEdgeFlagPool edgeFlagPool = pool as EdEdgeFlagPool;
            int aliveCount = edgeFlagPool.GetAliveElemCount();
            edgeIDs = new int[aliveCount];
            edgeFlags = new EdgeFlag[aliveCount];

            for (int i = 0; i < aliveCount; ++i)
            {
                edgeIDs[i] = edgeFlagPool.EdgeFlags[i].edgeID;
                edgeFlags[i] = edgeFlagPool.EdgeFlags[i].edgeFlag;
            }
        }
        public override void Deserialize(EdExtraPool pool)
        {
            EdEdgeFlagPool edgeFlagPool = pool as EdEdgeFlagPool;
            UnityEngine.Debug.Assert(edgeIDs.Length == edgeFlags.Length);
            int alivedElemCount = edgeIDs.Length;

            // The pool is emptied and then sized to the stored count, so entry i lands in slot i.
            edgeFlagPool.Empty();
            edgeFlagPool.AllocHeap(alivedElemCount, true);

            for (int i = 0; i < alivedElemCount; ++i)
            {
                edgeFlagPool.Deserialize(i, edgeIDs[i], edgeFlags[i]);
            }
        }
    }
}
