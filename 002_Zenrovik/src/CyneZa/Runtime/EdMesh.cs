/*
 * Stores an editable polygon mesh as a Unity asset: parallel pools of vertices, edges, loops,
 * faces, face holes, UVs and normals, plus any number of typed extra pools, all cross-referenced
 * by integer IDs. Creation methods issue or revive IDs in the pools and link them into rings: each
 * face or hole holds a circular list of loops, and each loop points at a vertex, an edge and an
 * optional UV. When AllowsBuildingAdjacency is set, edges also join per-vertex disk cycles and
 * loops join per-edge radial cycles; otherwise BuildAdjacency adds them later in one batch. A
 * derived EdMeshCache and a lazily computed bounding box sit alongside the pools and are marked
 * stale after bulk edits. The cache is created in Awake and again after deserialization, and the
 * extra-pool index is rebuilt from the serialized list each time.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UEObject = UnityEngine.Object;


namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public partial class EdMesh : ScriptableObject, ISerializationCallbackReceiver
    {
        public EdVertexPool VertexPool { get { return vertexPool; } }
        public EdEdgePool EdgePool { get { return edgePool; } }
        public EdLoopPool LoopPool { get { return loopPool; } }
        public EdFacePool FacePool { get { return facePool; } }
        public EdFaceHolePool FaceHolePool { get { return faceHolePool; } }
        public EdNormalPool NormalPool { get { return normalPool; } }
        public EdUVPool UVPool { get { return uvPool; } }
        public List<EdExtraPool> ExtraPools { get { return extraPools; } }
        /// <summary>
        /// Returned by reference so callers can change the version in place without copying it
        /// back.
        /// </summary>
        public ref EdBuildVersion BuildVersion { get { return ref buildVersion; } }

        [SerializeField] EdBuildVersion buildVersion;

        [SerializeField] private EdVertexPool vertexPool = new EdVertexPool();
        [SerializeField] private EdEdgePool edgePool = new EdEdgePool();
        [SerializeField] private EdLoopPool loopPool = new EdLoopPool();
        [SerializeField] private EdFacePool facePool = new EdFacePool();
        [SerializeField] private EdFaceHolePool faceHolePool = new EdFaceHolePool();
        [SerializeField] private EdUVPool uvPool = new EdUVPool();
        /// <summary>
        /// SerializeReference keeps the concrete subclass of each extra pool through serialization,
        /// so a pool comes back as the same type it was created as.
        /// </summary>
        [SerializeReference] private List<EdExtraPool> extraPools = new List<EdExtraPool>();

        /// <summary>
        /// Groups extra pools by the primary pool type their keys index into, so the Kill*ExtraPool
        /// methods reach only the pools affected by a removal. It is not serialized;
        /// OnAfterDeserializeExtraPools rebuilds it from extraPools.
        /// </summary>
        private Dictionary<Type, List<EdExtraPool>> extraPoolsDictionaryByPrimaryPool = new Dictionary<Type, List<EdExtraPool>>();

        [SerializeField] private EdNormalPool normalPool = new EdNormalPool();

        public bool IsRiggingMesh;

        /// <summary>
        /// Null until Awake or OnAfterDeserialize runs, which is why the cache-facing methods below
        /// check it before use.
        /// </summary>
        EdMeshCache meshCache;
        public EdMeshCache MeshCache { get { return meshCache; } }

        public EdMeshIteratorCache EdMeshIteratorCache { get; private set; } = new EdMeshIteratorCache();

        /// <summary>
        /// When false, CreateEdge and CreateFace/CreateFaceHole skip linking disk and radial
        /// cycles; BuildAdjacency later builds them for the whole mesh and sets this back to true.
        /// </summary>
        public bool AllowsBuildingAdjacency { get; set; } = true;
        private AABB boundBox;
        /// <summary>
        /// Starts true so the first read of BoundBox computes the box.
        /// </summary>
        private bool boundBoxCacheInvalidation = true;

        void Awake()
        {
            meshCache = new EdMeshCache(this);
        }

        /// <summary>
        /// Forwards to every pool, including the normal pool and each extra pool, so all of them
        /// recompute their high-water mark together.
        /// </summary>
        internal void ResetArrayLastIndex()
        {
            VertexPool.ResetArrayLastIndex();
            EdgePool.ResetArrayLastIndex();
            LoopPool.ResetArrayLastIndex();
            FacePool.ResetArrayLastIndex();
            FaceHolePool.ResetArrayLastIndex();
            UVPool.ResetArrayLastIndex();
            NormalPool.ResetArrayLastIndex();

            foreach (EdExtraPool extraPool in extraPools)
            {
                extraPool.ResetArrayLastIndex();
            }
        }

        public EdMesh GetEdMesh()
        {
            return this;
        }

        /// <summary>
        /// True if any of the vertex, edge, loop, face, face-hole or UV pools reports use; the
        /// normal and extra pools are not consulted.
        /// </summary>
        public bool IsUsed()
        {
            return VertexPool.IsUsed() || EdgePool.IsUsed() || LoopPool.IsUsed() || FacePool.IsUsed() || FaceHolePool.IsUsed() || UVPool.IsUsed();
        }

        public byte autoHotspotUVChannel;
        public CyneZaHotspot autoHotspot;

        /// <summary>
        /// Recomputed on read only when something has flagged it stale or the stored box reports it
        /// has not been collected; otherwise the cached value is returned as is.
        /// </summary>
        public AABB BoundBox
        {
            get
            {
                if (boundBoxCacheInvalidation || !boundBox.Collected)
                {
                    CalculateBoundBox();
                    boundBoxCacheInvalidation = false;
                }

                return boundBox;
            }
        }

        /// <summary>
        /// Unions the per-face boxes of live faces taken from MeshCache, scanning slots 0 up to but
        /// not including the face pool's last index and skipping dead ones. It needs meshCache to
        /// exist.
        /// </summary>
        void CalculateBoundBox()
        {
            boundBox.Reset();

            for (int i = 0; i < FacePool.GetArrayLastIndex(); i++)
            {
                if (FacePool.IsAlive(i))
                {
                    boundBox.Add(MeshCache.GetBoundBox(this, i));
                }
            }
        }

        /// <summary>
        /// Makes destMesh a copy of this mesh: destMesh is emptied first, then each main pool
        /// clones into its counterpart. The normal pool is not cloned here.
        /// </summary>
        public EdMesh Clone(EdMesh destMesh, bool copyVersion = false)
        {
            destMesh.Empty();

            VertexPool.Clone(destMesh.VertexPool);
            EdgePool.Clone(destMesh.EdgePool);
            LoopPool.Clone(destMesh.LoopPool);
            FacePool.Clone(destMesh.FacePool);
            FaceHolePool.Clone(destMesh.FaceHolePool);
            UVPool.Clone(destMesh.UVPool);

            // Extra pools are rebuilt by type in the destination; GetExtraPool creates an empty
            // pool of the same type, and the source pool then clones its contents into it.
            destMesh.ExtraPoolsClear();
            foreach (EdExtraPool extraPool in extraPools)
            {
                EdExtraPool copiedExtraPool = destMesh.GetExtraPool(extraPool.GetType());
                extraPool.CloneExtraPool(copiedExtraPool);
            }
            
            destMesh.IsRiggingMesh = IsRiggingMesh;

            // The build version is carried over only on request; otherwise destMesh keeps the
            // version it already had.
            if (copyVersion)
            {
                destMesh.buildVersion = BuildVersion;
            }

            // Rebuilds every cache of destMesh so nothing derived from its previous geometry
            // remains.
            destMesh.InvalidateCache();

            return destMesh;
        }

        /// <summary>
        /// Like Clone, but destMesh is not emptied first and its build version is never changed;
        /// each pool's Copy decides how existing destination data is treated.
        /// </summary>
        public EdMesh Copy(EdMesh destMesh)
        {
            VertexPool.Copy(destMesh.VertexPool);
            EdgePool.Copy(destMesh.EdgePool);
            LoopPool.Copy(destMesh.LoopPool);
            FacePool.Copy(destMesh.FacePool);
            FaceHolePool.Copy(destMesh.FaceHolePool);
            UVPool.Copy(destMesh.UVPool);

            destMesh.ExtraPoolsClear();
            foreach (EdExtraPool extraPool in extraPools)
            {
                EdExtraPool copiedExtraPool = destMesh.GetExtraPool(extraPool.GetType());
                extraPool.CopyExtraPool(copiedExtraPool);
            }
            
            destMesh.IsRiggingMesh = IsRiggingMesh;

            destMesh.InvalidateCache();

            return destMesh;
        }

        /// <summary>
        /// Appends edMesh to this mesh. Every offset is read before any pool grows, so all source
        /// IDs are shifted against this mesh's pre-join sizes; with 10 vertex slots here, for
        /// example, the vertex offset handed to every pool is 10.
        /// </summary>
        public void Join(EdMesh edMesh, Dictionary<int, int> materialOffset, Matrix4x4 transform)
        {
            EdElemOffset offset = new EdElemOffset();
            offset.vOffset = vertexPool.GetArrayLastIndex();
            offset.eOffset = edgePool.GetArrayLastIndex();
            offset.lOffset = loopPool.GetArrayLastIndex();
            offset.fOffset = facePool.GetArrayLastIndex();
            offset.hOffset = faceHolePool.GetArrayLastIndex();
            offset.uOffset = uvPool.GetArrayLastIndex();

            // Only the vertex pool gets the transform and only the face pool gets the material
            // remapping; each pool gets the full offset set so it can shift the IDs it holds that
            // point into other pools.
            vertexPool.Join(edMesh.VertexPool, offset, transform);
            edgePool.Join(edMesh.EdgePool, offset);
            loopPool.Join(edMesh.LoopPool, offset);
            facePool.Join(edMesh.FacePool, offset, materialOffset);
            faceHolePool.Join(edMesh.FaceHolePool, offset);
            uvPool.Join(edMesh.UVPool, offset);

            // Marks all hints, drops face caches and flags the box as stale, because the joined
            // elements carry no cached data yet.
            meshCache.MarkAllHintsAll();
            meshCache.InvalidateAllFaceCache();
            boundBoxCacheInvalidation = true;
        }

        /// <summary>
        /// Compacts the pools by dropping dead elements. UVs that no vertex uses are killed first
        /// so that they count as dead in the buffers built below.
        /// </summary>
        public void ClearDead()
        {
            uvPool.ClearUnusedUV(vertexPool);

            // Every offset buffer is built before any pool compacts. Each pool's ClearDead then
            // remaps its cross-references against the same pre-compaction layout, which would not
            // hold if a pool had already shifted its slots.
            EdElemDeadOffsetBuffers offsetBuffers = new EdElemDeadOffsetBuffers();
            offsetBuffers.vBuffer = vertexPool.CreateOffsetBufferByDeadElems();
            offsetBuffers.eBuffer = edgePool.CreateOffsetBufferByDeadElems();
            offsetBuffers.lBuffer = loopPool.CreateOffsetBufferByDeadElems();
            offsetBuffers.fBuffer = facePool.CreateOffsetBufferByDeadElems();
            offsetBuffers.hBuffer = faceHolePool.CreateOffsetBufferByDeadElems();
            offsetBuffers.uBuffer = uvPool.CreateOffsetBufferByDeadElems();
            offsetBuffers.nBuffer = normalPool.CreateOffsetBufferByDeadElems();

            vertexPool.ClearDead(offsetBuffers);
            edgePool.ClearDead(offsetBuffers);
            loopPool.ClearDead(offsetBuffers);
            facePool.ClearDead(offsetBuffers);
            faceHolePool.ClearDead(offsetBuffers);
            uvPool.ClearDead(offsetBuffers);

            // Extra pools get the same buffers, so the keys they store track their primary
            // elements to the new slots.
            foreach (EdExtraPool extraPool in extraPools)
            {
                extraPool.ClearDead(offsetBuffers);
            }

            meshCache.MarkAllHintsAll();
        }

        /// <summary>
        /// Unity calls this after loading. The pools rebuild their runtime state first, and then
        /// the extra-pool index is rebuilt, because later steps read both.
        /// </summary>
        public void OnAfterDeserialize()
        {
            vertexPool.OnAfterDeserialize();
            edgePool.OnAfterDeserialize();
            loopPool.OnAfterDeserialize();
            facePool.OnAfterDeserialize();
            faceHolePool.OnAfterDeserialize();
            uvPool.OnAfterDeserialize();

            OnAfterDeserializeExtraPools();

            // The unwrap channel needs the whole mesh, so it runs only after every pool is
            // restored.
            facePool.UpdateUnwrappedChannel(this);

            meshCache = new EdMeshCache(this);

            // UV seams stored as edge renderable flags are copied into EdEdgeFlagPool.
            // GetExtraPool creates that pool if it is missing, and an edge with no entry yet gets
            // a newly issued one bound to it.
            if (edgePool.IsUVSeam())
            {
                EdEdgeFlagPool edgeFlagPool = GetExtraPool<EdEdgeFlagPool>();
                foreach (int edgeID in new EdgeIter(this))
                {
                    if ((edgePool.GetRenderableFlags(edgeID) & EEdRenderableFlag.UVSeam) == EEdRenderableFlag.UVSeam)
                    {
                        int edgeFlagID = edgeFlagPool.GetExtraID(edgeID);
                        // GetExtraID returns -1 when the edge has no entry in the flag pool.
                        if (edgeFlagID == -1)
                        {
                            edgeFlagID = edgeFlagPool.IssueID();
                            edgeFlagPool.SetEdgeID(edgeFlagID, edgeID);
                        }
                        edgeFlagPool.MarkFlag(edgeFlagID, EdgeFlag.UVSeam);
                    }
                }
            }

            // Runs last so the cache built above is refreshed against the fully restored data,
            // including the seam flags.
            InvalidateCache();
        }

        public void OnBeforeSerialize()
        {
        }

        public void AddHint(EdBuildHint inHint)
        {
        }

        /// <summary>
        /// Empties the six main pools and removes the extra pools completely rather than emptying
        /// them; the normal pool is left untouched.
        /// </summary>
        public void Empty()
        {
            vertexPool.Empty();
            edgePool.Empty();
            loopPool.Empty();
            facePool.Empty();
            faceHolePool.Empty();
            uvPool.Empty();

            ExtraPoolsClear();
        }

        /// <summary>
        /// Checks alive counts, so a mesh whose slots are all dead counts as empty; extra and
        /// normal pools are ignored.
        /// </summary>
        public bool IsEmpty()
        {
            return vertexPool.GetAliveElemCount() == 0
                && edgePool.GetAliveElemCount() == 0
                && loopPool.GetAliveElemCount() == 0
                && facePool.GetAliveElemCount() == 0
                && faceHolePool.GetAliveElemCount() == 0
                && uvPool.GetAliveElemCount() == 0;
        }

        public void Restore(PartialEdMesh particalEdMesh)
        {
            particalEdMesh.Restore(this);
        }

        /// <summary>
        /// Applies one mapper to every main pool and every extra pool so that references between
        /// pools stay consistent.
        /// </summary>
        public void RemapIDs(EdElemPoolIDMapper idMapper)
        {
            VertexPool.RemapIDs(idMapper);
            EdgePool.RemapIDs(idMapper);
            LoopPool.RemapIDs(idMapper);
            FacePool.RemapIDs(idMapper);
            FaceHolePool.RemapIDs(idMapper);
            UVPool.RemapIDs(idMapper);

            ExtraPoolsRemap(idMapper);
        }


        /// <summary>
        /// Does nothing while adjacency is already being built on each creation. Otherwise it links
        /// the disk cycle of every edge, then the radial cycle of every loop (each around its own
        /// edge), and switches per-creation building back on.
        /// </summary>
        public void BuildAdjacency()
        {
            if (!AllowsBuildingAdjacency)
            {
                foreach (int eID in new EdgeIter(this))
                {
                    EdEdgeHelper edgeHelper = new EdEdgeHelper(this, eID);
                    edgeHelper.BuildDiskCycle();
                }


                foreach (int lID in new LoopIter(this))
                {
                    EdLoopHelper loopHelper = new EdLoopHelper(this, lID);
                    loopHelper.BuildRadialCycle(loopPool.GetEdgeID(lID));
                }

                AllowsBuildingAdjacency = true;
            }
        }

        public void EnableColors()
        {
            VertexPool.EnableColors();
        }

        public void DisableColors()
        {
            VertexPool.DisableColors();
        }

        public bool IsColorsEnabled()
        {
            return VertexPool.IsColorsEnabled;
        }

        public void EnableBoneWeights()
        {
            VertexPool.EnableBoneWeights();
        }

        public void DisableBoneWeights()
        {
            VertexPool.DisableBoneWeights();
        }

        public void ClearBoneWeights()
        {
            IsRiggingMesh = false;
            VertexPool.ClearBoneWeights();
        }

        public bool IsBoneWeightsDataEnabled()
        {
            return VertexPool.IsBoneWeightsDataEnabled;
        }

        public bool IsBoneWeightsEnabled()
        {
            return VertexPool.IsBoneWeightsBufferEnabled;
        }

        public bool IsRiggingMeshEnabled()
        {
            // Requires both the bone-weight buffer and the IsRiggingMesh flag; either alone gives
            // false.
            return VertexPool.IsBoneWeightsBufferEnabled && IsRiggingMesh;
        }

        /// <summary>
        /// Clears the list and the index together so that the index never points at a pool that is
        /// no longer listed.
        /// </summary>
        public void ExtraPoolsClear()
        {
            extraPools.Clear();
            extraPoolsDictionaryByPrimaryPool.Clear();
        }

        /// <summary>
        /// Linear search using a type cast, so a pool of a subclass of T also matches. If none
        /// exists and allowCreate is true, a new T is created with its parameterless constructor,
        /// listed and indexed; otherwise null is returned.
        /// </summary>
        public T GetExtraPool<T>(bool allowCreate = true) where T : EdExtraPool
        {
            foreach (EdExtraPool extraPool in extraPools)
            {
                T castedPool = extraPool as T;
                if (castedPool != null)
                {
                    return castedPool;
                }
            }

            if (allowCreate)
            {
                T newPool = Activator.CreateInstance<T>();
                extraPools.Add(newPool);
                AddExtraPoolDictionary(newPool);
                return newPool;
            }

            return null;
        }

        /// <summary>
        /// Unlike the generic overload, this one matches only the exact runtime type. Clone and
        /// Copy rely on this to get a destination pool of the same concrete type as the source.
        /// </summary>
        public EdExtraPool GetExtraPool(Type poolType, bool allowCreate = true)
        {
            foreach (EdExtraPool extraPool in extraPools)
            {
                if (extraPool.GetType() == poolType)
                {
                    return extraPool;
                }
            }

            if (allowCreate)
            {
                EdExtraPool newPool = Activator.CreateInstance(poolType) as EdExtraPool;
                extraPools.Add(newPool);
                AddExtraPoolDictionary(newPool);
                return newPool;
            }

            return null;
        }

        public void ExtraPoolsRemap(EdElemPoolIDMapper idMapper)
        {
            foreach (EdExtraPool extraPool in extraPools)
            {
                extraPool.RemapIDs(idMapper);
            }
        }

        /// <summary>
        /// Only pools implementing IExtraPoolType are indexed, under the primary pool type they
        /// report; other extra pools stay in the list but are never reached by the Kill*ExtraPool
        /// methods.
        /// </summary>
        void AddExtraPoolDictionary(EdExtraPool extraPool)
        {
            IExtraPoolType castExtraPool = extraPool as IExtraPoolType;
            if (castExtraPool != null)
            {
                if (extraPoolsDictionaryByPrimaryPool.TryGetValue(castExtraPool.GetPrimaryElemPoolType(), out List<EdExtraPool> extraPoolList))
                {
                    extraPoolList.Add(extraPool);
                }
                else
                {
                    extraPoolList = new List<EdExtraPool>();
                    extraPoolList.Add(extraPool);
                    extraPoolsDictionaryByPrimaryPool.Add(castExtraPool.GetPrimaryElemPoolType(), extraPoolList);
                }
            }
        }

        /// <summary>
        /// Tells each extra pool keyed by face ID to kill its entry for this face. The count check
        /// skips the dictionary lookup when there are no extra pools.
        /// </summary>
        public void KillFaceExtraPool(int faceID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdFacePool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(faceID);
                }
            }
        }

        public void KillFaceHoleExtraPool(int faceHoleID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdFaceHolePool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(faceHoleID);
                }
            }
        }

        public void KillEdgeExtraPool(int edgeID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdEdgePool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(edgeID);
                }
            }
        }

        public void KillLoopExtraPool(int loopID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdLoopPool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(loopID);
                }
            }
        }

        public void KillVertexExtraPool(int vertexID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdVertexPool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(vertexID);
                }
            }
        }

        public void KillUVExtraPool(int uvID)
        {
            if (extraPools.Count > 0 && extraPoolsDictionaryByPrimaryPool.TryGetValue(typeof(EdUVPool), out List<EdExtraPool> extraPoolList))
            {
                foreach (EdExtraPool extra in extraPoolList)
                {
                    extra.KillByKeyID(uvID);
                }
            }
        }

        /// <summary>
        /// The index is cleared and refilled because it is not serialized; each pool restores its
        /// own state before it is indexed.
        /// </summary>
        void OnAfterDeserializeExtraPools()
        {
            extraPoolsDictionaryByPrimaryPool.Clear();
            foreach (EdExtraPool extraPool in extraPools)
            {
                extraPool.OnAfterDeserialize();
                AddExtraPoolDictionary(extraPool);
            }
        }
    }

    partial class EdMesh
    {
        /// <summary>
        /// Scratch list reused by the List-based CreateFace so that no list is allocated per call;
        /// its contents are valid only during that call.
        /// </summary>
        private List<int> createFacesEdgeIDs = new List<int>();

        /// <summary>
        /// Issues a vertex with no flags and no edge (-1) at pos. When the bone-weight buffer is
        /// enabled, the vertex starts with the pool's default bind weight.
        /// </summary>
        public int CreateVertex(Vector3 pos)
        {
            int newVertexID = vertexPool.IssueID();
            vertexPool.SetRenderableFlags(newVertexID, EEdRenderableFlag.None);
            vertexPool.SetEdgeID(newVertexID, -1);
            vertexPool.SetPos(newVertexID, pos);

            if (vertexPool.IsBoneWeightsBufferEnabled)
            {
                vertexPool.SetBoneWeight(newVertexID, vertexPool.defaultBindBoneWeight);
            }

            return newVertexID;
        }

        /// <summary>
        /// With id -1 a fresh UV ID is issued; any other id is revived in place, so callers can
        /// restore a UV at a known slot.
        /// </summary>
        public int CreateUV(Vector2 uv, int id = -1)
        {
            if (id == -1)
            {
                id = uvPool.IssueID();
            }
            else
            {
                uvPool.Revive(id);
            }

            uvPool.SetUV(id, uv);
            return id;
        }

        
        /// <summary>
        /// Walks the disk cycles of both vertices in step, checking at each step whether v0's
        /// current edge contains v1 or v1's current edge contains v0. The loop ends as soon as
        /// either walk returns to its start, so the shorter cycle is fully checked, which is enough
        /// because a shared edge lies on both cycles. Returns -1 if either vertex has no edge or no
        /// match is found.
        /// </summary>
        public int FindEdgeID(int v0ID, int v1ID)
        {
            if (v0ID == v1ID)
            {
                UnityEngine.Debug.LogError(string.Format("Same Vertex {0}", v0ID));
            }
            Debug.Assert(v0ID != v1ID);

            EdVertexHelper v0Helper = new EdVertexHelper(this, v0ID);
            EdVertexHelper v1Helper = new EdVertexHelper(this, v1ID);
            if (v0Helper.EdgeID != -1 && v1Helper.EdgeID != -1)
            {
                EdEdgeHelper e0Helper = new EdEdgeHelper(this, v0Helper.EdgeID);
                EdEdgeHelper e1Helper = new EdEdgeHelper(this, v1Helper.EdgeID);

                do
                {
                    if (e0Helper.IsVertexInEdge(v1ID))
                    {
                        return e0Helper.GetID();
                    }
                    else if (e1Helper.IsVertexInEdge(v0ID))
                    {
                        return e1Helper.GetID();
                    }

                    e0Helper = new EdEdgeHelper(this, e0Helper.GetDiskNextEdgeID(v0ID));
                    e1Helper = new EdEdgeHelper(this, e1Helper.GetDiskNextEdgeID(v1ID));
                } while (e0Helper.GetID() != v0Helper.EdgeID && e1Helper.GetID() != v1Helper.EdgeID);

            }

            return -1;
        }


        public int CreateEdge(int v0ID, int v1ID, int id, out bool outNewEdgeFlag)
        {
            int edgeID = FindEdgeID(v0ID, v1ID);
            // Reports a new edge only when no edge already joins the two vertices and the caller's
            // id is either -1 or not alive.
            outNewEdgeFlag = (id == -1 || !edgePool.IsAlive(id)) && edgeID == -1;

            // An existing edge between the vertices wins over the requested id; it is revived if
            // dead and returned unchanged.
            if (edgeID != -1)
            {
                Debug.Assert(id == -1 || id == edgeID);

                if (!edgePool.IsAlive(edgeID))
                {
                    edgePool.Revive(edgeID);
                }

                return edgeID;
            }

            // Reached only when no edge joins the vertices. An id of -1 issues a fresh slot and a
            // dead id is revived; a live id is overwritten in place.
            if (id == -1)
            {
                id = edgePool.IssueID();
            }
            else if (!EdgePool.IsAlive(id))
            {
                edgePool.Revive(id);
            }
            edgePool.SetV0ID(id, v0ID);
            edgePool.SetV1ID(id, v1ID);

            edgePool.SetLoopID(id, -1);

            // All four disk links point at the edge itself, giving a one-element cycle at each
            // end; BuildDiskCycle splices it into the vertices' existing cycles when adjacency is
            // being built.
            edgePool.SetV0DLNextEdgeID(id, id);
            edgePool.SetV1DLNextEdgeID(id, id);
            edgePool.SetV0DLPrevEdgeID(id, id);
            edgePool.SetV1DLPrevEdgeID(id, id);

            if (AllowsBuildingAdjacency)
            {
                EdEdgeHelper helper = new EdEdgeHelper(this, id);
                helper.BuildDiskCycle();
            }

            return id;
        }

        /// <summary>
        /// Creates or revives a loop that records its vertex, UV, edge, face and hole, with all
        /// ring and radial links set to -1 for the caller to fill in.
        /// </summary>
        public int CreateLoop(int vertexID, int uvID, int edgeID, int faceID, int faceHoleID, int id)
        {
            if (id == -1)
            {
                id = loopPool.IssueID();
            }
            else
            {
                loopPool.Revive(id);
            }

            loopPool.SetVertexID(id, vertexID);
            loopPool.SetUVID(id, uvID);
            loopPool.SetEdgeID(id, edgeID);
            loopPool.SetFaceID(id, faceID);
            loopPool.SetFaceHoleID(id, faceHoleID);
            loopPool.SetRadialPrevID(id, -1);
            loopPool.SetRadialNextID(id, -1);
            loopPool.SetLoopPrevID(id, -1);
            loopPool.SetLoopNextID(id, -1);
            return id;
        }

        /// <summary>
        /// Creates or reuses the edge, stores it at the given index of outLoopEdgeIDs, and records
        /// it in outNewEdgeIDs only when CreateEdge reports it as newly made.
        /// </summary>
        int CreateEdgeForFaceOrHoleCreation(int v0ID, int v1ID, int edgeID, int indexInLoopEdgeIDs, int[] outLoopEdgeIDs, List<int> outNewEdgeIDs)
        {
            int newEdgeID = CreateEdge(v0ID, v1ID, edgeID, out bool newEdgeFlag);
            if (newEdgeFlag)
            {
                outNewEdgeIDs.Add(newEdgeID);
            }
            outLoopEdgeIDs[indexInLoopEdgeIDs] = newEdgeID;
            return newEdgeID;
        }

        /// <summary>
        /// Edge i joins the previous vertex (wrapping to the last) to vertex i. For vertices [a, b,
        /// c] the edges are (c,a), (a,b), (b,c), so the loop at each vertex takes the edge that
        /// arrives there.
        /// </summary>
        public int CreateFace(int[] vertexIDs, int[] uvIDs = null)
        {
            int[] loopEdgeIDs = new int[vertexIDs.Length];

            int vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                int edgeID = CreateEdge(vertexIDs[vertexIndex], vertexIDs[i], -1, out bool unused1);
                loopEdgeIDs[i] = edgeID;
                vertexIndex = i;
            }

            return CreateFace(vertexIDs, uvIDs, loopEdgeIDs, -1, null);
        }

        public int CreateFace(List<int> vertexIDs, List<int> uvIDs = null)
        {
            createFacesEdgeIDs.Clear();

            int vertexIndex = vertexIDs.Count - 1;
            for (int i = 0; i < vertexIDs.Count; i++)
            {
                int edgeID = CreateEdge(vertexIDs[vertexIndex], vertexIDs[i], -1, out bool unused1);
                createFacesEdgeIDs.Add(edgeID);
                vertexIndex = i;
            }

            return CreateFace(vertexIDs, uvIDs, createFacesEdgeIDs, -1, null);
        }

        /// <summary>
        /// Edges with a reserved ID are created in the first pass and the remaining edges in the
        /// second, so every reserved ID is revived before the pool issues any fresh one. Both
        /// passes use the same wrap-around pairing as the plain overloads.
        /// </summary>
        public int CreateFace(int[] vertexIDs, int[] uvIDs, int faceID, ReservedEdgeLoopIDs reservedIDs, out List<int> outNewEdgeIDs, out int[] outLoopEdgeIDs)
        {
            outNewEdgeIDs = new List<int>();
            int[] newLoopEdgeIDs = new int[vertexIDs.Length];
            outLoopEdgeIDs = new int[vertexIDs.Length];

            int vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                if (reservedIDs.GetEdgeID(i) != -1)
                {
                    newLoopEdgeIDs[i] = CreateEdgeForFaceOrHoleCreation(vertexIDs[vertexIndex], vertexIDs[i], reservedIDs.GetEdgeID(i), i, outLoopEdgeIDs, outNewEdgeIDs);
                }
                vertexIndex = i;
            }

            vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                if (reservedIDs.GetEdgeID(i) == -1)
                {
                    newLoopEdgeIDs[i] = CreateEdgeForFaceOrHoleCreation(vertexIDs[vertexIndex], vertexIDs[i], -1, i, outLoopEdgeIDs, outNewEdgeIDs);
                }
                vertexIndex = i;
            }

            return CreateFace(vertexIDs, uvIDs, newLoopEdgeIDs, faceID, reservedIDs.loopIDs);
        }

        /// <summary>
        /// Builds the face around existing edges: edgeIDs[i] must be the edge ending at
        /// vertexIDs[i]. UVs are optional; when given, their count must match the vertices, and the
        /// face is flagged as unwrapped.
        /// </summary>
        public int CreateFace(List<int> vertexIDs, List<int> uvIDs, List<int> edgeIDs, int faceID, List<int> reservedLoopIDs)
        {
            Debug.Assert(uvIDs == null || uvIDs.Count == 0 || uvIDs.Count == vertexIDs.Count);

            if (faceID == -1)
            {
                faceID = facePool.IssueID();
            }
            else
            {
                facePool.Revive(faceID);
            }

            facePool.SetEntryHoleID(faceID, -1);

            if (uvIDs == null || uvIDs.Count == 0)
            {
                FacePool.SetUnwrapFlag(faceID, false);
            }
            else
            {
                for (int i = 0; i < vertexIDs.Count; i++)
                {
                    // A UV already bound to a different vertex only triggers a warning; the loop
                    // below rebinds it to this face's vertex.
                    if ((UVPool.GetVertexID(uvIDs[i]) != vertexIDs[i]) && UVPool.GetVertexID(uvIDs[i]) != -1)
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Wrong VertexID in UVID : {0} VertexID {1} UV's VertexID {2} FaceID {3}", uvIDs[i], vertexIDs[i], UVPool.GetVertexID(uvIDs[i]), faceID));
                    }
                }

                FacePool.SetUnwrapFlag(faceID, true);
            }

            int entryLoopID = -1;
            int loopID = -1;
            // Creates one loop per vertex and chains each to the previous one. Each loop takes a
            // reserved loop ID at the same index when the reserved list is non-empty, so a
            // non-empty list must cover every vertex.
            for (int i = 0; i < vertexIDs.Count; i++)
            {
                int newLoopID = CreateLoop(vertexIDs[i],
                    uvIDs != null && i < uvIDs.Count ? uvIDs[i] : -1,
                    edgeIDs[i],
                    faceID, -1,
                    reservedLoopIDs != null && reservedLoopIDs.Count > 0 ? reservedLoopIDs[i] : -1);

                EdLoopHelper newLoop = new EdLoopHelper(this, newLoopID);

                if (i == 0)
                {
                    entryLoopID = loopID = newLoopID;
                    facePool.SetEntryLoopID(faceID, entryLoopID);
                }
                else
                {
                    EdLoopHelper oldLoop = new EdLoopHelper(this, loopID);

                    newLoop.LoopPrevID = loopID;
                    oldLoop.LoopNextID = newLoopID;

                    loopID = newLoopID;
                }

                if (AllowsBuildingAdjacency)
                {
                    newLoop.BuildRadialCycle(edgeIDs[i]);
                }

                if (uvIDs != null && i < uvIDs.Count)
                {
                    if (uvIDs[i] != -1)
                    {
                        uvPool.SetVertexID(uvIDs[i], vertexIDs[i]);
                    }
                }
            }

            // Closes the chain into a ring: the first loop's prev becomes the last loop and the
            // last loop's next becomes the first. With one vertex, the loop links to itself.
            loopPool.SetLoopPrevID(entryLoopID, loopID);
            loopPool.SetLoopNextID(loopID, entryLoopID);

            EdMeshIteratorCache.ResetCache();

            meshCache.MarkHintFace(faceID, EdFaceHint.All);
            meshCache.MarkHintFace(faceID, EdFaceHint.UVIsland);

            // Vertex, loop and edge updates are marked only for faces on unwrap channel 0.
            if (facePool.GetUnwrapChannel(faceID) == 0)
            {
                meshCache.MarkUpdateByFace(faceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
            }

            if (uvIDs != null && uvIDs.Count > 0 && uvIDs[0] != -1)
            {
                uvPool.SetVertexID(uvIDs[0], vertexIDs[0]);
            }

            return faceID;
        }

        /// <summary>
        /// The array variant of the builder above. A missing UV array is replaced by all -1
        /// entries, so every loop gets an explicit "no UV". Only EdFaceHint.All is marked for the
        /// new face.
        /// </summary>
        public int CreateFace(int[] vertexIDs, int[] uvIDs, int[] edgeIDs, int faceID, int[] reservedLoopIDs)
        {
            Debug.Assert(uvIDs == null || uvIDs.Length == 0 || uvIDs.Length == vertexIDs.Length);

            if (faceID == -1)
            {
                faceID = facePool.IssueID();
            }
            else
            {
                facePool.Revive(faceID);
            }

            facePool.SetEntryHoleID(faceID, -1);

            if (uvIDs == null || uvIDs.Length == 0)
            {
                uvIDs = CreateNullUVs(vertexIDs);
                FacePool.SetUnwrapFlag(faceID, false);
            }
            else
            {
                for (int i = 0; i < vertexIDs.Length; i++)
                {
                    if ((UVPool.GetVertexID(uvIDs[i]) != vertexIDs[i]) && UVPool.GetVertexID(uvIDs[i]) != -1)
                    {
                        UnityEngine.Debug.LogWarning(string.Format("Wrong VertexID in UVID : {0} VertexID {1} UV's VertexID {2} FaceID {3}", uvIDs[i], vertexIDs[i], UVPool.GetVertexID(uvIDs[i]), faceID));
                    }
                }

                FacePool.SetUnwrapFlag(faceID, true);
            }

            int entryLoopID = -1;
            int loopID = -1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                int newLoopID = CreateLoop(vertexIDs[i],
                                            uvIDs[i],
                                            edgeIDs[i],
                                            faceID,
                                            -1,
                                            reservedLoopIDs != null && reservedLoopIDs.Length > 0 ? reservedLoopIDs[i] : -1);

                EdLoopHelper newLoop = new EdLoopHelper(this, newLoopID);

                if (i == 0)
                {
                    entryLoopID = loopID = newLoopID;
                    facePool.SetEntryLoopID(faceID, entryLoopID);
                }
                else
                {
                    EdLoopHelper oldLoop = new EdLoopHelper(this, loopID);

                    newLoop.LoopPrevID = loopID;
                    oldLoop.LoopNextID = newLoopID;

                    loopID = newLoopID;
                }

                if (AllowsBuildingAdjacency)
                {
                    newLoop.BuildRadialCycle(edgeIDs[i]);
                }

                if (uvIDs[i] != -1)
                {
                    uvPool.SetVertexID(uvIDs[i], vertexIDs[i]);
                }
            }

            loopPool.SetLoopPrevID(entryLoopID, loopID);
            loopPool.SetLoopNextID(loopID, entryLoopID);

            meshCache.MarkHintFace(faceID, EdFaceHint.All);

            if (uvIDs[0] != -1)
            {
                uvPool.SetVertexID(uvIDs[0], vertexIDs[0]);
            }

            return faceID;
        }

        /// <summary>
        /// Reserved edges are created first and the remaining edges second, as in the reserved
        /// CreateFace. A missing UV array becomes all -1, and the reserved loop IDs are handed to
        /// the inner overload.
        /// </summary>
        public int CreateFaceHole(int[] vertexIDs, int[] uvIDs, int holeID, int faceID, ReservedEdgeLoopIDs reservedIDs, out List<int> outNewEdgeIDs, out int[] outLoopEdgeIDs)
        {
            outNewEdgeIDs = new List<int>();
            int[] newLoopEdgeIDs = new int[vertexIDs.Length];
            outLoopEdgeIDs = new int[vertexIDs.Length];

            int vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                if (reservedIDs.GetEdgeID(i) != -1)
                {
                    newLoopEdgeIDs[i] = CreateEdgeForFaceOrHoleCreation(vertexIDs[vertexIndex], vertexIDs[i], reservedIDs.GetEdgeID(i), i, outLoopEdgeIDs, outNewEdgeIDs);
                }
                vertexIndex = i;
            }

            vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                if (reservedIDs.GetEdgeID(i) == -1)
                {
                    newLoopEdgeIDs[i] = CreateEdgeForFaceOrHoleCreation(vertexIDs[vertexIndex], vertexIDs[i], -1, i, outLoopEdgeIDs, outNewEdgeIDs);
                }
                vertexIndex = i;
            }

            if (uvIDs == null || uvIDs.Length == 0)
            {
                uvIDs = CreateNullUVs(vertexIDs);
            }

            return CreateFaceHole(vertexIDs, uvIDs, holeID, faceID, reservedIDs.loopIDs);
        }
        public int CreateFaceHole(int[] vertexIDs, int[] uvIDs, int holeID, int faceID)
        {
            if (uvIDs == null || uvIDs.Length == 0)
            {
                uvIDs = CreateNullUVs(vertexIDs);
            }

            return CreateFaceHole(vertexIDs, uvIDs, holeID, faceID, null);
        }

        /// <summary>
        /// Adds a hole to an existing face (faceID must not be -1). Holes form a doubly linked list
        /// that ends in -1 at both ends and is not circular; a face's first hole becomes its entry
        /// hole, and later holes are appended after LastHoleID.
        /// </summary>
        int CreateFaceHole(int[] vertexIDs, int[] uvIDs, int holeID, int faceID, int[] reservedLoopIDs)
        {
            Debug.Assert(faceID != -1);
            Debug.Assert(uvIDs == null || uvIDs.Length == vertexIDs.Length);

            if (holeID == -1)
            {
                holeID = faceHolePool.IssueID();
            }
            else
            {
                faceHolePool.Revive(holeID);
            }

            FaceHolePool.SetFaceID(holeID, faceID);
            FaceHolePool.SetEntryLoopID(holeID, -1);
            FaceHolePool.SetNextHoleID(holeID, -1);
            FaceHolePool.SetPrevHoleID(holeID, -1);

            EdFaceHelper faceHelper = new EdFaceHelper(this, faceID);
            if (faceHelper.EntryHoleID == -1)
            {
                faceHelper.EntryHoleID = holeID;
                FaceHolePool.SetNextHoleID(holeID, -1);
                FaceHolePool.SetPrevHoleID(holeID, -1);
            }
            else
            {
                int lastHoleID = faceHelper.LastHoleID;
                FaceHolePool.SetNextHoleID(lastHoleID, holeID);
                FaceHolePool.SetPrevHoleID(holeID, lastHoleID);
                FaceHolePool.SetNextHoleID(holeID, -1);
            }

            // The hole's edges use the same wrap-around pairing as faces, and CreateEdge reuses
            // any edge that already joins two consecutive vertices.
            int[] loopEdgeIDs = new int[vertexIDs.Length];

            int vertexIndex = vertexIDs.Length - 1;
            for (int i = 0; i < vertexIDs.Length; i++)
            {
                int edgeID = CreateEdge(vertexIDs[vertexIndex], vertexIDs[i], -1, out bool unused);
                loopEdgeIDs[i] = edgeID;
                vertexIndex = i;
            }

            int entryLoopID = -1;
            int loopID = -1;
            // Loops record both the face and the hole and are closed into a ring like a face's
            // loops. Unlike in CreateFace, the UVs are not bound to the vertices here.
            for (int i = 0; i < loopEdgeIDs.Length; i++)
            {
                int newLoopID = CreateLoop(vertexIDs[i], uvIDs[i], loopEdgeIDs[i], faceID, holeID,
                                                    reservedLoopIDs != null && reservedLoopIDs.Length > 0 ? reservedLoopIDs[i] : -1);

                EdLoopHelper newLoop = new EdLoopHelper(this, newLoopID);
                if (i == 0)
                {
                    entryLoopID = loopID = newLoopID;
                    faceHolePool.SetEntryLoopID(holeID, newLoopID);
                }
                else
                {
                    EdLoopHelper oldLoop = new EdLoopHelper(this, loopID);

                    newLoop.LoopPrevID = loopID;
                    oldLoop.LoopNextID = newLoopID;

                    loopID = newLoopID;
                }

                if (AllowsBuildingAdjacency)
                {
                    newLoop.BuildRadialCycle(loopEdgeIDs[i]);
                }
            }

            loopPool.SetLoopPrevID(entryLoopID, loopID);
            loopPool.SetLoopNextID(loopID, entryLoopID);

            if (FacePool.GetUnwrapChannel(faceID) == 0)
            {
                MeshCache.MarkUpdateByFace(faceID, EdVertexHint.All, EdLoopHint.All, EdEdgeHint.All);
            }

            return holeID;
        }

        /// <summary>
        /// Issues one fresh UV per vertex and binds each UV to its vertex at the same index.
        /// </summary>
        int[] CreateUVs(int[] vertexIDs)
        {
            int[] newUVIDs = new int[vertexIDs.Length];
            for (int i = 0; i < newUVIDs.Length; i++)
            {
                newUVIDs[i] = uvPool.IssueID();
                uvPool.SetVertexID(newUVIDs[i], vertexIDs[i]);
            }

            return newUVIDs;
        }

        /// <summary>
        /// Returns an array of -1 entries, one per vertex, meaning "no UV" for each loop.
        /// </summary>
        int[] CreateNullUVs(int[] vertexIDs)
        {
            int[] newUVIDs = new int[vertexIDs.Length];
            for (int i = 0; i < newUVIDs.Length; i++)
            {
                newUVIDs[i] = -1;
            }

            return newUVIDs;
        }

        public EdVertex GetVertex(int id)
        {
            return vertexPool.Get(id);
        }

        public EdEdge GetEdge(int id)
        {
            return edgePool.Get(id);
        }

        public EdLoop GetLoop(int id)
        {
            return loopPool.Get(id);
        }

        public EdFace GetFace(int id)
        {
            return facePool.Get(id);
        }

        public EdFaceHole GetFaceHole(int id)
        {
            return faceHolePool.Get(id);
        }

        public ref EdUV GetUV(int id)
        {
            return ref uvPool.Get(id);
        }

        /// <summary>
        /// After the pool kills the vertex, its position is reset to zero and the vertex's
        /// extra-pool entries are killed too.
        /// </summary>
        public void KillVertex(int id)
        {
            vertexPool.Kill(id);
            vertexPool.SetPos(id, Vector3.zero);
            KillVertexExtraPool(id);
        }

        public void KillEdge(int id)
        {
            edgePool.Kill(id);
            KillEdgeExtraPool(id);
        }

        public void KillLoop(int id)
        {
            loopPool.Kill(id);
            KillLoopExtraPool(id);
        }

        public void KillFace(int id)
        {
            facePool.Kill(id);
            KillFaceExtraPool(id);
        }

        public void KillFaceHole(int id)
        {
            faceHolePool.Kill(id);
            KillFaceHoleExtraPool(id);
        }

        public void KillUV(int id)
        {
            uvPool.Kill(id);
        }

        public void SetColor(int vID, Color color)
        {
            VertexPool.SetColor(vID, color);
        }

        public void SetBoneWeight(int vID, BoneWeight boneWeight)
        {
            VertexPool.SetBoneWeight(vID, boneWeight);
        }

        /// <summary>
        /// True only when no live face has an area above 0.001; a mesh with no faces also returns
        /// true.
        /// </summary>
        public bool CheckAllDegenerateTriangles()
        {
            foreach (int fID in new FaceIter(this))
            {
                EdFaceHelper faceHelper = new EdFaceHelper(this, fID);
                if (faceHelper.CalculateArea() > 0.001f)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Flags the bounding box as stale and, once the cache exists, marks every hint and
        /// rebuilds the whole cache at once.
        /// </summary>
        public void InvalidateCache()
        {
            boundBoxCacheInvalidation = true;
            if (meshCache != null)
            {
                meshCache.MarkAllHints(EdBuildHint.All);
                meshCache.UpdateAllCache();
            }
        }

        /// <summary>
        /// Only flags the bounding box as stale; the rest of the cache stays as it is.
        /// </summary>
        public void InvalidateCacheObsolete()
        {
            boundBoxCacheInvalidation = true;
        }

        /// <summary>
        /// Only marks the given hints (positions and UVs by default) for a later update; no cache
        /// is rebuilt here.
        /// </summary>
        public void UpdateAllLoopPosNormalUVs(EdBuildHint edBuildHint = EdBuildHint.Positions | EdBuildHint.UVs)
        {   
            if (meshCache != null)
            {
                meshCache.MarkAllHints(edBuildHint);
            }
        }

        public void BuildBVH()
        {
            if (meshCache != null)
            {
                meshCache.BuildBVH(this);

            }
        }

        /// <summary>
        /// Marks the vertex BVH dirty instead of rebuilding it here.
        /// </summary>
        public void ModifyVertexBVH()
        {
            if (meshCache != null)
            {
                meshCache.SetDirty(BvhBuildHint.Vertex);
            }
        }

        public void ModifyEdgeBVH()
        {
            if (meshCache != null)
            {
                meshCache.SetDirty(BvhBuildHint.Edge);
            }
        }

        public void ModifyFaceBVH(List<int> faceIDs)
        {
            if (meshCache != null)
            {
                meshCache.ModifyFaceBVH(faceIDs);
            }
        }

        public void AddFaceBVH(int faceID)
        {
            if (meshCache != null)
            {
                meshCache.AddFaceBVH(faceID);
            }
        }

        /// <summary>
        /// Adds each face to the BVH one at a time through the single-face call.
        /// </summary>
        public void AddFaceBVH(List<int> faceIDs)
        {
            if (meshCache != null)
            {
                foreach (int faceID in faceIDs)
                {
                    meshCache.AddFaceBVH(faceID);
                }
            }
        }

        public void KillFaceBVH(int faceID)
        {
            if (meshCache != null)
            {
                meshCache.KillFaceBVH(faceID);
            }
        }

        public void KillFacesBVH(List<int> faceIDs)
        {
            if (meshCache != null)
            {
                foreach (int faceID in faceIDs)
                {
                    meshCache.KillFaceBVH(faceID);
                }
            }
        }

        public void Refitting()
        {
            if (MeshCache != null)
            {
                meshCache.Refitting();
            }
        }

        /// <summary>
        /// With no cache the pick fails, returning false and -1 as the face ID.
        /// </summary>
        public bool PickFaceID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int faceID)
        {
            if (meshCache != null)
            {
                return meshCache.PickFaceID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out faceID);
            }
            faceID = -1;
            return false;
        }

        public bool PickEdgeID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int edgeID)
        {
            if (meshCache != null)
            {
                return meshCache.PickEdgeID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out edgeID);
            }
            edgeID = -1;
            return false;
        }

        public bool PickVertexID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int vertexID)
        {
            if (meshCache != null)
            {
                return meshCache.PickVertexID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out vertexID);
            }

            vertexID = -1;
            return false;
        }
    }
}
