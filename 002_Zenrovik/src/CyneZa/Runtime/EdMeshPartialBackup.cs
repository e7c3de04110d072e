/*
 * Records a partial copy of an EdMesh and reads elements back through it. The Save methods start
 * at one vertex, edge, face, face hole, loop or UV and walk the mesh's topology: edges around a
 * vertex, faces around an edge, and loops and holes of a face. They pass each element they reach
 * to the virtual Add hooks, which subclasses can override. The base hooks append only per-element
 * data: positions, bone weights, colors and UV coordinates. The Get accessors return the backed-up
 * value when the matching partial pool maps an ID to a value index, and otherwise read the live
 * mesh held in edMesh. Backup and OnAfterDeserialize keep the extra-pool list and its lookup
 * dictionary in step, and RecordArrayCapacity and ResetCapaticy carry pool capacities across to a
 * later reallocation.
 */
using MessagePack;

using System;

using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    [Serializable]
    public partial class EdMeshPartialBackup : ISerializationCallbackReceiver
    {

        /// <summary>
        /// The live mesh that every getter falls back to and whose ExtraPools Backup mirrors. It is
        /// set only by the constructor.
        /// </summary>
        [SerializeField]
        public EdMesh edMesh;

        //Preset用のメッシュ配列確保用変数
        //ハイポリモデルのプリセットに影響を与えない様にするためのバッファ
        public int VertexSize;
        /// <summary>
        /// Together with VertexSize, these hold the largest ArrayCapacity that RecordArrayCapacity
        /// has seen for each pool, and they are the sizes ResetCapaticy reallocates to.
        /// </summary>
        public int EdgeSize;
        public int LoopSize;
        public int FaceSize;
        public int FaceHoleSize;
        public int UVSize;



        /// <summary>
        /// Empties the attribute lists, the six element pools and the contents of each extra
        /// partial pool. FacePlanes, FaceBoundBox, FaceVertexNum and the multi-UV lists are left as
        /// they are, and so are the ExtraPartialPool list and its dictionary, so extra pools still
        /// map to the same backups afterwards.
        /// </summary>
        public void Clear()
            {

            Positions.Clear();
            BoneWeights.Clear();
            Colors.Clear();
            UVCoords.Clear();

            VertexPartialPool.Clear();
            EdgePartialPool.Clear();
            LoopPartialPool.Clear();
            FacePartialPool.Clear();
            FaceHolePartialPool.Clear();
            UVPartialPool.Clear();

            // Only each extra pool's contents are cleared here, not the list that holds them.
            foreach (var extraPartialPool in ExtraPartialPool)
            {
                extraPartialPool.Clear();
            }


        }

        //Element部分
        [SerializeField]public EdMeshPartialBackupPool<EdVertex> VertexPartialPool = new EdMeshPartialBackupPool<EdVertex>();
        [SerializeField]public EdMeshPartialBackupPool<EdEdge> EdgePartialPool = new EdMeshPartialBackupPool<EdEdge>();
        [SerializeField]public EdMeshPartialBackupPool<EdLoop> LoopPartialPool = new EdMeshPartialBackupPool<EdLoop>();
        [SerializeField]public EdMeshPartialBackupPool<EdFace> FacePartialPool = new EdMeshPartialBackupPool<EdFace>();
        [SerializeField]public EdMeshPartialBackupPool<EdFaceHole> FaceHolePartialPool = new EdMeshPartialBackupPool<EdFaceHole>();
        [SerializeField]public EdMeshPartialBackupPool<EdUV> UVPartialPool = new EdMeshPartialBackupPool<EdUV>();

        /// <summary>
        /// Indexed by the value ID that VertexPartialPool returns for a vertex, as VertexGetPos
        /// does. AddVertex appends one entry per call, so a vertex passed twice gets two entries.
        /// </summary>
        [SerializeField] public List<Vector3> Positions = new List<Vector3>();
        /// <summary>
        /// AddVertex appends here only when bone weights are enabled, so this list can be shorter
        /// than Positions. VertexGetBoneWeight checks the count for that reason.
        /// </summary>
        [SerializeField] public List<BoneWeight> BoneWeights = new List<BoneWeight>();
        [SerializeField] public List<Color> Colors = new List<Color>();
        public List<int> MultiUVChannelName = new List<int>();
        /// <summary>
        /// Read as MultiUVIDs[channel].UVList[valueID] by LoopGetMultiUVChannelUVID, so each
        /// channel's list is indexed by the loop's value ID in LoopPartialPool.
        /// </summary>
        public List<MultiUVChannel> MultiUVIDs = new List<MultiUVChannel>();

        [Serializable]
        public struct MultiUVChannel
        {
            public List<int> UVList;
        }
        /// <summary>
        /// Indexed by the value ID from UVPartialPool in UVGetUV. AddUV appends one coordinate per
        /// valid UV ID it receives.
        /// </summary>
        public List<UnityEngine.Vector2> UVCoords = new List<UnityEngine.Vector2>();

        //面法線データ
        [SerializeField]public List<PlaneEx> FacePlanes = new List<PlaneEx>();

        //面の境界ボックス
        [SerializeField]public List<AABB> FaceBoundBox = new List<AABB>();

        //面の頂点数
        [SerializeField]public List<int> FaceVertexNum = new List<int>();


        //partialbackup の ExtraPool用
        [SerializeReference]public List<IExtraPoolBackup> ExtraPartialPool = new List<IExtraPoolBackup>();
        /// <summary>
        /// Keyed by the live extra pool that each backup wraps. Unity does not serialize
        /// Dictionary, so after deserialization this is rebuilt from ExtraPartialPool, which is
        /// serialized by reference.
        /// </summary>
        public Dictionary<EdElemPool, IExtraPoolBackup> ExtraPartialPoolDictionary = new Dictionary<EdElemPool, IExtraPoolBackup>();



        /// <summary>
        /// Only binds the live mesh. The lists and pools start empty from their field initializers.
        /// </summary>
        public EdMeshPartialBackup(EdMesh edMesh)
        {
            this.edMesh = edMesh;
        }


        /// <summary>
        /// Base hook for a vertex. The position is always appended, while the bone weight and color
        /// are appended only when the vertex helper reports them enabled. With colors disabled, for
        /// example, three calls give Positions.Count 3 and Colors.Count 0.
        /// </summary>
        public virtual void AddVertex(int vertexID, EdMesh edMesh)
        {
            EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, vertexID);
            Positions.Add(vertexHelper.Pos);
            if (vertexHelper.IsBoneWeightsEnabled())
            {
                BoneWeights.Add(vertexHelper.BoneWeight);
            }
            if (vertexHelper.IsColorEnabled())
            {
                Colors.Add(vertexHelper.Color);
            }
            return;
        }

        /// <summary>
        /// Overrides still see every edge the Save methods reach, including dead edges that
        /// SaveEdge passes before returning.
        /// </summary>
        public virtual void AddEdge(int edgeID, EdMesh edMesh)
        {
            //EdgeはColorもBoneWeightも持たないので早期リターン
            return;
        }

        public virtual void AddLoop(int loopID, EdMesh edMesh)
        {
            //LoopはColorもBoneWeightも持たないので早期リターン
            return;

        }

        /// <summary>
        /// Looks up the face-color and face-UV-parameter extra pools with false. The ?. calls skip
        /// either pool when it comes back null. The IDs returned by GetExtraID are not kept.
        /// </summary>
        public virtual void AddFace(int faceID, EdMesh edMesh)
        {
            EdFaceColorPool colorPool = edMesh.GetExtraPool<EdFaceColorPool>(false);
            colorPool?.GetExtraID(faceID);

            EdFaceUVParamPool uvPool = edMesh.GetExtraPool<EdFaceUVParamPool>(false);
            uvPool?.GetExtraID(faceID);

            return;
        }

        public virtual void AddFaceHole(int faceHoleID, EdMesh edMesh)
        {
            //FaceHoleはColorもBoneWeightもUVも持たないので早期リターン
        }

        /// <summary>
        /// A UV ID of -1 is ignored. SaveShelfLoop passes the loop's UV ID without checking it, so
        /// this guard is what filters unset UVs there.
        /// </summary>
        public virtual void AddUV(int uvID, EdMesh edMesh)
        {
            if (uvID != -1)
            {
                var uvHelper = new EdUVHelper(edMesh, uvID);
                UVCoords.Add(uvHelper.UV);
            }
        }

        /// <summary>
        /// Rebuilds the list and dictionary with one fresh generic partial pool per extra pool in
        /// the live mesh. When ExtraPools is null, the existing entries are kept unchanged.
        /// </summary>
        public void Backup()
        {
            var extraPools = edMesh.ExtraPools;

            if (extraPools != null)
            {
                ExtraPartialPool.Clear();
                ExtraPartialPoolDictionary.Clear();
                foreach (var extraPool in extraPools)
                {
                    IExtraPoolType extraPoolType = extraPool as IExtraPoolType;
                    Type partialPoolType = typeof(EdMeshPartialBackupPool<>);
                    // The backup pool's type argument comes from the element type that the extra
                    // pool reports, so a pool of T gets an EdMeshPartialBackupPool<T>.
                    Type[] generic = { extraPoolType.GetElemType() };

                    // Reflection is needed because the element type is known only at run time. The
                    // instance is created through its parameterless constructor and then bound
                    // with SetPool.
                    IExtraPoolBackup newPool = Activator.CreateInstance(partialPoolType.MakeGenericType(generic)) as IExtraPoolBackup;
                    newPool.SetPool(extraPool);
                    ExtraPartialPool.Add(newPool);
                    // Dictionary.Add throws if two extra pools give the same GetPool() key.
                    ExtraPartialPoolDictionary.Add(newPool.GetPool(), newPool);
                }
            }
        }

        public void Restore(EdMesh edMesh)
        {
        }

        /// <summary>
        /// A vertex that is single or not alive is recorded on its own. Otherwise each edge in its
        /// disk cycle goes through SaveEdge, which goes on to save the surrounding faces, so the
        /// vertex itself is reached through those faces.
        /// </summary>
        public void SaveVertex(int vertexID, EdMesh edMesh)
        {

            EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, vertexID);

            if (vertexHelper.IsSingle() || !vertexHelper.IsAlive)
            {
                AddVertex( vertexID, edMesh);
            }
            else
            {
                foreach (var edgeID in (new DiskEdgeIter(edMesh, vertexID)))
                {
                    SaveEdge(edgeID, edMesh);
                }
            }
        }

        /// <summary>
        /// A dead edge is passed to AddEdge and nothing else. A live edge with faces has each face
        /// around it saved in full. A single edge is handled in the next branch.
        /// </summary>
        public void SaveEdge(int edgeID, EdMesh edMesh)
        {
            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            if (!edgeHelper.IsAlive)
            {
                AddEdge(edgeID, edMesh);
                return;
            }

            // For a single edge, the edge and both endpoints are recorded. Then, at each endpoint,
            // every other edge in the disk cycle is either recorded the same way (if it is single
            // too) or has its radial faces saved.
            if (edgeHelper.IsSingle())
            {
                AddEdge(edgeID, edMesh);
                AddVertex(edgeHelper.V0ID, edMesh);
                AddVertex(edgeHelper.V1ID, edMesh);
                foreach (var vertexID in new int[] { edgeHelper.V0ID, edgeHelper.V1ID })
                {
                    foreach (var diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                    {
                        // The starting edge appears in both endpoints' disk cycles and has already
                        // been recorded above.
                        if (diskEdgeID == edgeID) continue;

                        EdEdgeHelper diskEdgeHelper = new EdEdgeHelper(edMesh, diskEdgeID);
                        if (diskEdgeHelper.IsSingle())
                        {
                            AddEdge(diskEdgeID, edMesh);
                            AddVertex(diskEdgeHelper.V0ID, edMesh);
                            AddVertex(diskEdgeHelper.V1ID, edMesh);
                        }
                        else
                        {
                            foreach (var faceID in new RadialFaceIter(edMesh, diskEdgeID))
                            {
                                SaveFace(faceID, edMesh);
                            }
                        }
                    }
                }

            }
            else
            {
                foreach (var faceID in new RadialFaceIter(edMesh, edgeID))
                {
                    SaveFace(faceID, edMesh);
                }
            }
        }

        /// <summary>
        /// AddFace runs even for a dead face, so overrides see the ID. Only a live face goes on to
        /// its boundary loops and holes, each expanded through SaveLoop.
        /// </summary>
        public void SaveFace(int inFaceID, EdMesh edMesh)
        {
            AddFace(inFaceID, edMesh);
            if (edMesh.FacePool.IsAlive(inFaceID))
            {
                foreach (var loopID in new FaceLoopIter(edMesh, inFaceID, false))
                {
                    SaveLoop(loopID, edMesh);
                }
                foreach (var holeID in new FaceHoleInFaceIter(edMesh, inFaceID))
                {
                    SaveFaceHole(holeID, edMesh);
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as SaveFace: the hole is always passed to AddFaceHole, and its
        /// loops are expanded only when the hole is alive.
        /// </summary>
        public void SaveFaceHole(int inFaceHoleID, EdMesh edMesh)
        {
            AddFaceHole(inFaceHoleID, edMesh);
            if (edMesh.FaceHolePool.IsAlive(inFaceHoleID))
            {
                foreach (var loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID))
                {
                    SaveLoop(loopID, edMesh);
                }
            }
        }
        /// <summary>
        /// Records a loop's whole neighbourhood: every face around the loop's edge with all its
        /// loops, their vertices, edges, enabled-channel UVs and holes, and then every other edge
        /// at both ends of that edge. IDs repeat across these walks. For example, a corner vertex
        /// shared by two faces around the edge is passed once per face, and the base AddVertex
        /// appends it each time.
        /// </summary>
        protected void SaveLoop(int inLoopID, EdMesh edMesh)
        {

            AddLoop(inLoopID, edMesh);

            // A dead loop has no valid edge to expand from, so only the loop ID itself is
            // recorded.
            if (!edMesh.LoopPool.IsAlive(inLoopID))
            {
                return;
            }
            int radialEdgeID = edMesh.LoopPool.GetEdgeID(inLoopID);
            foreach (var radialFaceID in new RadialFaceIter(edMesh, radialEdgeID))
            {
                AddFace(radialFaceID, edMesh);
                foreach (var radialLoopID in new FaceLoopIter(edMesh, radialFaceID, false))
                {
                    AddVertex(edMesh.LoopPool.GetVertexID(radialLoopID), edMesh);
                    AddEdge(edMesh.LoopPool.GetEdgeID(radialLoopID), edMesh);
                    AddLoop(radialLoopID, edMesh);

                    EdLoopHelper loopHelper = new EdLoopHelper(edMesh, radialLoopID);

                    // Only channels enabled on the loop pool are read, and a channel whose UV ID
                    // is -1 is skipped before AddUV is called.
                    for (int uvChannel = 0; uvChannel < EdLoopPool.MaxUVChannel; uvChannel++)
                    {
                        if (edMesh.LoopPool.GetMultiUVEnabled(uvChannel))
                        {
                            int uvID = loopHelper.GetUVID(uvChannel);
                            if (uvID != -1)
                            {

                                AddUV(uvID, edMesh);

                            }
                        }
                    }

                    // A loop of the face's outer boundary can still carry a hole ID, and -1 means
                    // it has none.
                    int faceHoleID = edMesh.LoopPool.GetFaceHoleID(radialLoopID);
                    if (faceHoleID != -1)
                    {

                        AddFaceHole(faceHoleID, edMesh);

                    }
                }
                // The holes inside each radial face are walked separately, so their loops,
                // vertices, edges and UVs are recorded as well.
                foreach (var holeID in new FaceHoleInFaceIter(edMesh, radialFaceID))
                {


                    AddFaceHole(holeID, edMesh);
                    foreach (var radialFaceHoleLoop in new FaceHoleLoopIter(edMesh, holeID))
                    {
                        AddVertex(edMesh.LoopPool.GetVertexID(radialFaceHoleLoop), edMesh);
                        AddEdge(edMesh.LoopPool.GetEdgeID(radialFaceHoleLoop), edMesh);
                        AddLoop(radialFaceHoleLoop, edMesh);

                        EdLoopHelper loopHelper = new EdLoopHelper(edMesh, radialFaceHoleLoop);

                        for (int uvChannel = 0; uvChannel < EdLoopPool.MaxUVChannel; uvChannel++)
                        {
                            if (edMesh.LoopPool.GetMultiUVEnabled(uvChannel))
                            {
                                int uvID = loopHelper.GetUVID(uvChannel);
                                if (uvID != -1)
                                {

                                    AddUV(uvID, edMesh);

                                }
                            }
                        }

                    }
                }
            }

            // Finishes with the ring around the loop's edge. For each endpoint, every other edge
            // there is recorded along with its far vertex. The shared endpoint is not passed
            // again, because of the V0ID and V1ID checks.
            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, radialEdgeID);
            foreach (var vertexID in new int[] { edgeHelper.V0ID, edgeHelper.V1ID })
            {
                foreach (var diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                {
                    if (diskEdgeID == radialEdgeID) continue;
                    EdEdgeHelper diskEdgeHelper = new EdEdgeHelper(edMesh, diskEdgeID);
                    AddEdge(diskEdgeID, edMesh);
                    if (diskEdgeHelper.V0ID != vertexID)
                    {
                        AddVertex(diskEdgeHelper.V0ID, edMesh);
                    }
                    if (diskEdgeHelper.V1ID != vertexID)
                    {
                        AddVertex(diskEdgeHelper.V1ID, edMesh);
                    }
                }
            }
        }

        /// <summary>
        /// The UV is recorded first. Then, if its vertex is alive, the vertex is expanded through
        /// SaveVertex, which pulls in the faces around it.
        /// </summary>
        public void SaveUV(int inUVID, EdMesh edMesh)
        {
            AddUV(inUVID, edMesh);

            EdUVHelper uvHelper = new EdUVHelper(edMesh, inUVID);
            if (edMesh.VertexPool.IsAlive(uvHelper.VertexID))
            {
                SaveVertex(uvHelper.VertexID, edMesh);
            }
        }

        internal BoneWeight GetVertexBoneWeight(int inVertexID)
        {
            //PrefabOverride時のBoneWeight暫定対応
            return EdVertexPool.defaultBoneWeight;
        }

        public void UpdateModified(EdMesh edMesh, EdBuildHint hint)
        {
        }

        /// <summary>
        /// Returns true when any recorded size is larger than the pool's current capacity. For
        /// example, VertexSize 1024 against ArrayCapacity 512 gives true. The flag is taken before
        /// the AllocHeap calls, so it reflects the capacities as they were on entry.
        /// </summary>
        public bool ResetCapaticy(EdMesh edMesh)
        {
            bool hasModified =  VertexSize > edMesh.VertexPool.ArrayCapacity || EdgeSize > edMesh.EdgePool.ArrayCapacity || LoopSize > edMesh.LoopPool.ArrayCapacity ||
                FaceSize > edMesh.FacePool.ArrayCapacity || FaceHoleSize > edMesh.FaceHolePool.ArrayCapacity || UVSize > edMesh.UVPool.ArrayCapacity;
            
            edMesh.VertexPool.AllocHeap(VertexSize,true);
            edMesh.EdgePool.AllocHeap(EdgeSize, true);
            edMesh.LoopPool.AllocHeap(LoopSize, true);
            edMesh.FacePool.AllocHeap(FaceSize, true);
            edMesh.FaceHolePool.AllocHeap(FaceHoleSize, true);
            edMesh.UVPool.AllocHeap(UVSize, true);
            // Runs after all six pools have been reallocated, so the cache sync sees their new
            // sizes.
            edMesh.MeshCache.SyncAllCachePool();

            return hasModified;
        }

        /// <summary>
        /// Only ever raises the recorded sizes. For example, with VertexSize 300, a capacity of 256
        /// leaves it at 300, while a capacity of 512 raises it to 512.
        /// </summary>
        public void RecordArrayCapacity(EdMesh edMesh)
        {
            if (VertexSize < edMesh.VertexPool.ArrayCapacity) VertexSize = edMesh.VertexPool.ArrayCapacity;
            if (EdgeSize < edMesh.EdgePool.ArrayCapacity)     EdgeSize   = edMesh.EdgePool.ArrayCapacity;
            if (LoopSize < edMesh.LoopPool.ArrayCapacity)     LoopSize   = edMesh.LoopPool.ArrayCapacity;
            if (FaceSize < edMesh.FacePool.ArrayCapacity)     FaceSize   = edMesh.FacePool.ArrayCapacity;
            if (FaceHoleSize < edMesh.FaceHolePool.ArrayCapacity) FaceHoleSize  = edMesh.FaceHolePool.ArrayCapacity;
            if (UVSize < edMesh.UVPool.ArrayCapacity) UVSize = edMesh.UVPool.ArrayCapacity;
        }

        //透過撃ち削り出し用
        public void SaveShelfVertex(int vertexID, EdMesh edMesh)
        {
            // A shallow counterpart of SaveVertex: the edges around a live, non-single vertex are
            // passed to AddEdge only, without expanding into faces.
            EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, vertexID);

            if (vertexHelper.IsSingle() || !vertexHelper.IsAlive)
            {
                AddVertex(vertexID, edMesh);
            }
            else
            {
                foreach (var edgeID in (new DiskEdgeIter(edMesh, vertexID)))
                {
                    AddEdge(edgeID, edMesh);
                }
            }
        }

        /// <summary>
        /// Mirrors SaveEdge, except that radial faces are passed to AddFace and not expanded into
        /// their loops and holes.
        /// </summary>
        public void SaveShelfEdge(int edgeID, EdMesh edMesh)
        {
            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            if (!edgeHelper.IsAlive)
            {
                AddEdge(edgeID, edMesh);
                return;
            }

            if (edgeHelper.IsSingle())
            {
                AddEdge(edgeID, edMesh);
                AddVertex(edgeHelper.V0ID, edMesh);
                AddVertex(edgeHelper.V1ID, edMesh);
                foreach (var vertexID in new int[] { edgeHelper.V0ID, edgeHelper.V1ID })
                {
                    foreach (var diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                    {
                        if (diskEdgeID == edgeID) continue;

                        EdEdgeHelper diskEdgeHelper = new EdEdgeHelper(edMesh, diskEdgeID);
                        if (diskEdgeHelper.IsSingle())
                        {
                            AddEdge(diskEdgeID, edMesh);
                            AddVertex(diskEdgeHelper.V0ID, edMesh);
                            AddVertex(diskEdgeHelper.V1ID, edMesh);
                        }
                        else
                        {
                            foreach (var faceID in new RadialFaceIter(edMesh, diskEdgeID))
                            {
                                AddFace(faceID, edMesh);
                            }
                        }
                    }
                }

            }
            else
            {
                foreach (var faceID in new RadialFaceIter(edMesh, edgeID))
                {
                    AddFace(faceID, edMesh);
                }
            }
        }

        /// <summary>
        /// Mirrors SaveFace, except that loops and holes go to AddLoop and AddFaceHole directly,
        /// without walking their neighbourhoods.
        /// </summary>
        public void SaveShelfFace(int inFaceID, EdMesh edMesh)
        {
            AddFace(inFaceID, edMesh);
            if (edMesh.FacePool.IsAlive(inFaceID))
            {
                foreach (var loopID in new FaceLoopIter(edMesh, inFaceID, false))
                {
                    AddLoop(loopID, edMesh);
                }
                foreach (var holeID in new FaceHoleInFaceIter(edMesh, inFaceID))
                {
                    AddFaceHole(holeID, edMesh);
                }
            }
        }

        public void SaveShelfFaceHole(int inFaceHoleID, EdMesh edMesh)
        {
            AddFaceHole(inFaceHoleID, edMesh);
            if (edMesh.FaceHolePool.IsAlive(inFaceHoleID))
            {
                foreach (var loopID in new FaceHoleLoopIter(edMesh, inFaceHoleID))
                {
                    AddLoop(loopID, edMesh);
                }
            }
        }

        /// <summary>
        /// Mirrors SaveLoop with two differences. Each loop's single GetUVID value is recorded in
        /// place of the enabled multi-UV channels. Loops of holes inside the radial faces are
        /// recorded, but their vertices, edges and UVs are not.
        /// </summary>
        protected void SaveShelfLoop(int inLoopID, EdMesh edMesh)
        {

            AddLoop(inLoopID, edMesh);

            if (!edMesh.LoopPool.IsAlive(inLoopID))
            {
                return;
            }
            int radialEdgeID = edMesh.LoopPool.GetEdgeID(inLoopID);
            foreach (var radialFaceID in new RadialFaceIter(edMesh, radialEdgeID))
            {
                AddFace(radialFaceID, edMesh);
                foreach (var radialLoopID in new FaceLoopIter(edMesh, radialFaceID, false))
                {
                    AddVertex(edMesh.LoopPool.GetVertexID(radialLoopID), edMesh);
                    AddEdge(edMesh.LoopPool.GetEdgeID(radialLoopID), edMesh);
                    AddLoop(radialLoopID, edMesh);
                    // The ID may be -1 here, and AddUV discards it.
                    AddUV(edMesh.LoopPool.GetUVID(radialLoopID), edMesh);

                    int faceHoleID = edMesh.LoopPool.GetFaceHoleID(radialLoopID);
                    if (faceHoleID != -1)
                    {
                        AddFaceHole(faceHoleID, edMesh);
                    }
                }
                foreach (var faceHoleID in new FaceHoleInFaceIter(edMesh, radialFaceID))
                {
                    AddFaceHole(faceHoleID, edMesh);
                    foreach (var loopID in new FaceHoleLoopIter(edMesh, faceHoleID))
                    {
                        AddLoop(loopID, edMesh);
                    }
                }
            }

            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, radialEdgeID);
            foreach (var vertexID in new int[] { edgeHelper.V0ID, edgeHelper.V1ID })
            {
                foreach (var diskEdgeID in new DiskEdgeIter(edMesh, vertexID))
                {
                    if (diskEdgeID == radialEdgeID) continue;
                    EdEdgeHelper diskEdgeHelper = new EdEdgeHelper(edMesh, diskEdgeID);
                    AddEdge(diskEdgeID, edMesh);
                    if (diskEdgeHelper.V0ID != vertexID)
                    {
                        AddVertex(diskEdgeHelper.V0ID, edMesh);
                    }
                    if (diskEdgeHelper.V1ID != vertexID)
                    {
                        AddVertex(diskEdgeHelper.V1ID, edMesh);
                    }
                }
            }
        }

        /// <summary>
        /// Unlike SaveUV, the live vertex is recorded alone through AddVertex, with no expansion
        /// into its edges or faces.
        /// </summary>
        public void SaveShelfUV(int inUVID, EdMesh edMesh)
        {
            AddUV(inUVID, edMesh);

            EdUVHelper uvHelper = new EdUVHelper(edMesh, inUVID);
            if (edMesh.VertexPool.IsAlive(uvHelper.VertexID))
            {
                AddVertex(uvHelper.VertexID, edMesh);
            }
        }

        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
        }
        /// <summary>
        /// Restores the dictionary that Unity does not serialize from the deserialized
        /// ExtraPartialPool list. When the list is empty, the dictionary is left as it was.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            //Partial版にも対応
            if (ExtraPartialPool.Count > 0)
            {
                // Cleared first because Dictionary.Add throws on a key that is already present.
                ExtraPartialPoolDictionary.Clear();
                foreach (var extraPool in ExtraPartialPool)
                {
                    ExtraPartialPoolDictionary.Add(extraPool.GetPool(), extraPool);
                }
            }
        }

        // Each element reads its backed-up copy when one was saved, else the live mesh's.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdVertex GetVertex(int vertexID)
        {
            // A value ID of -1 means the vertex has no backed-up entry, so the live pool is read
            // instead.
            int valueID = VertexPartialPool.GetValueID(vertexID);
            return valueID != -1 ? VertexPartialPool.BackupDatas[valueID] : edMesh.VertexPool.Get(vertexID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdEdge GetEdge(int edgeID)
        {
            int valueID = EdgePartialPool.GetValueID(edgeID);
            return valueID != -1 ? EdgePartialPool.BackupDatas[valueID] : edMesh.EdgePool.Get(edgeID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdLoop GetLoop(int loopID)
        {
            int valueID = LoopPartialPool.GetValueID(loopID);
            return valueID != -1 ? LoopPartialPool.BackupDatas[valueID] : edMesh.LoopPool.Get(loopID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdFace GetFace(int faceID)
        {
            int valueID = FacePartialPool.GetValueID(faceID);
            return valueID != -1 ? FacePartialPool.BackupDatas[valueID] : edMesh.FacePool.Get(faceID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdFaceHole GetFaceHole(int faceHoleID)
        {
            int valueID = FaceHolePartialPool.GetValueID(faceHoleID);
            return valueID != -1 ? FaceHolePartialPool.BackupDatas[valueID] : edMesh.FaceHolePool.Get(faceHoleID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal EdUV GetUV(int uvID)
        {
            int valueID = UVPartialPool.GetValueID(uvID);
            return valueID != -1 ? UVPartialPool.BackupDatas[valueID] : edMesh.UVPool.Get(uvID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceGetMatID(int faceID)
        {
            return GetFace(faceID).matID;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceGetSmoothingMask(int faceID)
        {
            return GetFace(faceID).smoothingMask;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal PlaneEx FaceGetPlane(int faceID)
        {
            // FacePlanes is indexed by the same value ID as FacePartialPool. Without a backed-up
            // entry, the plane comes from the live mesh cache.
            int valueID = FacePartialPool.GetValueID(faceID);
            if (valueID != -1)
            {
                return FacePlanes[valueID];
            }
            return edMesh.MeshCache.GetPlane(faceID, false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal AABB FaceGetBoundBox(int faceID)
        {
            // FaceBoundBox is indexed by the value ID in FacePartialPool, like FacePlanes. When
            // the face has no entry, the box comes from the live mesh cache.
            int valueID = FacePartialPool.GetValueID(faceID);
            if (valueID != -1)
            {
                return FaceBoundBox[valueID];
            }
            return edMesh.MeshCache.GetBoundBox(edMesh, faceID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceGetVertexNum(int faceID)
        {
            // FaceVertexNum uses the same value-ID indexing. When the face has no entry, the mesh
            // cache supplies the count.
            int valueID = FacePartialPool.GetValueID(faceID);
            if (valueID != -1)
            {
                return FaceVertexNum[valueID];
            }
            return edMesh.MeshCache.GetVertexNum(edMesh, faceID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int VertexGetEdgeID(int vertexID)
        {
            return GetVertex(vertexID).edge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Vector3 VertexGetPos(int vertexID)
        {
            // Positions has one entry for each AddVertex call, so a backed-up vertex's value ID
            // indexes it directly.
            int valueID = VertexPartialPool.GetValueID(vertexID);
            if (valueID != -1)
            {
                return Positions[valueID];
            }
            return edMesh.VertexPool.GetPos(vertexID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Color VertexGetColor(int vertexID)
        {
            int valueID = VertexPartialPool.GetValueID(vertexID);
            // Colors can be shorter than Positions when colors were disabled during backup. A
            // value ID past its end, for example 5 with Colors.Count 0, falls back to the live
            // pool.
            if (valueID != -1 && valueID < Colors.Count)
            {
                return Colors[valueID];
            }
            return edMesh.VertexPool.GetColor(vertexID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal BoneWeight VertexGetBoneWeight(int vertexID)
        {
            int valueID = VertexPartialPool.GetValueID(vertexID);
            // Same bound check as the color getter, because bone weights are appended only when
            // enabled.
            if (valueID != -1 && valueID < BoneWeights.Count)
            {
                return BoneWeights[valueID];
            }
            return edMesh.VertexPool.GetBoneWeight(vertexID);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetVertexID(int loopID)
        {
            return GetLoop(loopID).vertex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetEdgeID(int loopID)
        {
            return GetLoop(loopID).edge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetFaceID(int loopID)
        {
            return GetLoop(loopID).face;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetFaceHoleID(int loopID)
        {
            return GetLoop(loopID).faceHole;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetUVID(int loopID)
        {
            return GetLoop(loopID).uv;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetRadialPrevID(int loopID)
        {
            return GetLoop(loopID).radialPrev;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetRadialNextID(int loopID)
        {
            return GetLoop(loopID).radialNext;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetLoopPrevID(int loopID)
        {
            return GetLoop(loopID).loopPrev;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetLoopNextID(int loopID)
        {
            return GetLoop(loopID).loopNext;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int LoopGetMultiUVChannelUVID(int loopID, int uvChannel)
        {
            // A loop that has been backed up reads the UV ID for the channel from the per-channel
            // lists, and any other loop reads it from the live loop pool.
            int valueID = LoopPartialPool.GetValueID(loopID);
            if (valueID != -1)
            {
                return MultiUVIDs[uvChannel].UVList[valueID];
            }
            return edMesh.LoopPool.GetMultiUVChannelUVID(loopID, uvChannel);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetLoopID(int edgeID)
        {
            return GetEdge(edgeID).loop;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV0ID(int edgeID)
        {
            return GetEdge(edgeID).v0;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV1ID(int edgeID)
        {
            return GetEdge(edgeID).v1;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV0DLNextEdgeID(int edgeID)
        {
            return GetEdge(edgeID).v0DLNextEdge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV1DLNextEdgeID(int edgeID)
        {
            return GetEdge(edgeID).v1DLNextEdge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV0DLPrevEdgeID(int edgeID)
        {
            return GetEdge(edgeID).v0DLPrevEdge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int EdgeGetV1DLPrevEdgeID(int edgeID)
        {
            return GetEdge(edgeID).v1DLPrevEdge;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceGetEntryHoleID(int faceID)
        {
            return GetFace(faceID).entryHole;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool FaceGetUnwrapFlag(int faceID)
        {
            // Returns true when bit 0 of unwrappedChannel is clear. For example, 2 gives true and
            // 3 gives false.
            return !((GetFace(faceID).unwrappedChannel & 1) == 1);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceGetEntryLoopID(int faceID)
        {
            return GetFace(faceID).entryLoop;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceHoleGetEntryLoopID(int faceHoleID)
        {
            return GetFaceHole(faceHoleID).entryLoop;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceHoleGetFaceID(int faceHoleID)
        {
            return GetFaceHole(faceHoleID).face;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceHoleGetNextHoleID(int faceHoleID)
        {
            return GetFaceHole(faceHoleID).nextHole;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int FaceHoleGetPrevHoleID(int faceHoleID)
        {
            return GetFaceHole(faceHoleID).prevHole;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal int UVGetVertexID(int uvID)
        {
            return GetUV(uvID).vertex;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Vector2 UVGetUV(int uvID)
        {
            // UVCoords is indexed by the value ID from UVPartialPool. UVs with no backed-up entry
            // are read from the live UV pool.
            int valueID = UVPartialPool.GetValueID(uvID);
            if (valueID != -1)
            {
                return UVCoords[valueID];
            }
            return edMesh.UVPool.GetUV(uvID);
        }

    }

}
