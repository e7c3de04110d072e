/*
 * Packs a whole EdMesh into one record of per-pool packs, a list of extra-pool packs and a build
 * version string, and restores a mesh from it. Serialize works on a clone, so dead elements are
 * dropped from the clone rather than from the source mesh. Deserialize fills the base pools first,
 * then the extra pools. It then recomputes the array bounds, UV state and UV seam edge flags, and
 * restores the build version last.
 */
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using Zenrovik.CyneZa.Runtime.MessagePack;
namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    /// <summary>
    /// Normal由于不是常态数据，作为EdVertexPool的其中一项数据，要特殊处理
    /// 注意，序列化函数是const函数，需要外部保证只有合法的normal才会被序列化
    /// </summary>
    [MessagePackObject()]
    public struct EdNormalPoolDataPack
    {
        [Key(0)] public int[] loopID;
        [Key(1)] public UnityEngine.Quaternion[] normal;

        /// <summary>
        /// Sizes both arrays to the live normal count of a dense pool.
        /// </summary>
        public void Serialize(EdNormalPool edNormalPool)
        {
            UnityEngine.Debug.Assert(edNormalPool.GetAliveElemCount() == edNormalPool.GetArrayLastIndex());
            var aliveElemCount = edNormalPool.GetAliveElemCount();
            loopID = new int[aliveElemCount];
            normal = new UnityEngine.Quaternion[aliveElemCount];
        }

        // 反序列化要求先调用EdLoopPool.Deserialize, 否则Normal无法存储成功
        internal void Deserialize(EdNormalPool normalPool)
        {
            ;// per loop normal is done in edgeLoop pool deserialize phase
        }
    }

    [MessagePackObject()]
    public struct EdMeshDataPack
    {
        // vertex
        [Key(0)] public EdVertexPoolDataPack vertexPool;
        // edge
        [Key(1)] public EdEdgePoolDataPack edgePool;
        // edge loop
        [Key(2)] public EdLoopPoolDataPack loopPool;
        // face
        [Key(3)] public EdFacePoolDataPack facePool;
        // face hole
        [Key(4)] public EdFaceHolePoolDataPack faceHolePool;
        // uv
        [Key(5)] public EdUVPoolDataPack uvPool;
        // build version
        [Key(7)] public string buildVersion;// 为了兼容老文件写入空字符串""，避免MessagePack序列化的时候写入null
        // extra pool
        [Key(8)] public EdExtraPoolDataPack[] extraPool;

        /// <summary>
        /// Packs a copy of the mesh with its dead elements cleared, so every pool is dense, with
        /// one pack for each extra pool.
        /// </summary>
        public void Serialize(EdMesh edMesh)
        {
            // A scratch ScriptableObject receives the copy, so ClearDead can compact it without
            // touching edMesh.
            var cloneMesh = UnityEngine.ScriptableObject.CreateInstance<EdMesh>();
            edMesh.Clone(cloneMesh, true);
            // Compaction makes each pool dense, which is what the per-pool Serialize asserts
            // require.
            cloneMesh.ClearDead();

            vertexPool.Serialize(cloneMesh.VertexPool);
            edgePool.Serialize(cloneMesh.EdgePool);
            loopPool.Serialize(cloneMesh.LoopPool);
            facePool.Serialize(cloneMesh.FacePool);
            faceHolePool.Serialize(cloneMesh.FaceHolePool);
            uvPool.Serialize(cloneMesh.UVPool);

            var extraPacks = new System.Collections.Generic.List<EdExtraPoolDataPack>();
            foreach (var pool in cloneMesh.ExtraPools)
            {
                // Each known pool type gets its matching pack; any other pool gives null and is
                // left out of the output.
                EdExtraPoolDataPack pack =
                    pool is EdEdgeFlagPool ? new EdEdgeFlagPoolDataPack() :
                    pool is EdFaceColorPool ? new EdFaceColorPoolDataPack() :
                    pool is EdCustomNormalPool ? new EdCustomNormalPoolDataPack() :
                    pool is EdFaceUVParamPool ? new EdFaceUVParamPoolDataPack() :
                    pool is EdHotspotPool ? (EdExtraPoolDataPack)new EdHotspotPoolDataPack() : null;
                if (pack != null)
                {
                    pack.Serialize(pool);
                    extraPacks.Add(pack);
                }
            }
            extraPool = extraPacks.ToArray();

            buildVersion = cloneMesh.BuildVersion.ToString();
            // DestroyImmediate frees the scratch mesh once every pool has been read.
            UnityEngine.Object.DestroyImmediate(cloneMesh);
        }

        // 将Pack里存储的数据反序列化到MeshObject，并做合法性检查
        internal void Deserialize(EdMesh edMesh)
        {
            vertexPool.Deserialize(edMesh.VertexPool);

            edgePool.Deserialize(edMesh.EdgePool);

            loopPool.Deserialize(edMesh.LoopPool);

            facePool.Deserialize(edMesh.FacePool);

            faceHolePool.Deserialize(edMesh.FaceHolePool);

            uvPool.Deserialize(edMesh.UVPool);

            // A null or empty extra list skips this step entirely.
            if (extraPool != null && extraPool.Length != 0)
            {
                for(int i=0; i<extraPool.Length; ++i)
                {
                    // The pack's own pool type picks which extra pool of the mesh receives its
                    // data.
                    var extra = edMesh.GetExtraPool(extraPool[i].GetPoolType(), true);
                    extraPool[i].Deserialize(extra);
                }
            }

            // This is called only once all pools, the extra ones included, have been filled.
            edMesh.ResetArrayLastIndex();

            // A true result is logged as broken multi-UV, but loading carries on.
            if (edMesh.FacePool.UpdateUVChecker(edMesh))
            {
                UnityEngine.Debug.LogError("Broken Multi UV Detected. ");
            }

            edMesh.FacePool.UpdateUnwrappedChannel(edMesh);

            // edge flag need update
            if (edMesh.EdgePool.IsUVSeam() )
            {
                var edgeFlagPool = edMesh.GetExtraPool<EdEdgeFlagPool>(true);
                // 建立EdgeID到EdgeFlag的索引
                foreach (int i in new EdgeIter(edMesh))
                {
                    // Edges whose renderable flags carry UVSeam get a matching UVSeam mark in the
                    // edge flag pool.
                    if ((edMesh.EdgePool.GetRenderableFlags(i) & EEdRenderableFlag.UVSeam) == EEdRenderableFlag.UVSeam)
                    {
                        int edID = edgeFlagPool.GetExtraID(i);

                        // An extra ID of -1 means the edge has no flag entry yet, so a new one is
                        // issued and linked to edge i.
                        if (edID == -1)
                        {
                            edID = edgeFlagPool.IssueID();
                            edgeFlagPool.SetEdgeID(edID, i);
                        }
                        edgeFlagPool.MarkFlag(edID, EdgeFlag.UVSeam);
                    }
                }
            }

            // The version string read from the pack is parsed back into the mesh last.
            edMesh.BuildVersion.FromString(buildVersion);
        }
    }
}
