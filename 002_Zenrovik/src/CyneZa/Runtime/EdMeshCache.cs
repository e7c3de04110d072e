/*
 * Caches per-element data derived from an editable mesh (loop positions, normals, UVs, colors and
 * bone weights, face planes, boxes and triangles, edge sharpness) so a renderable mesh can be
 * assembled without recomputing every element. MarkHint methods set flag bits in per-element hint
 * arrays. UpdateCache and MeshCacheBuild then grow the arrays to pool capacity through the Sync
 * methods and recompute cached entries, mostly only those whose flags are set, in parallel ranges.
 * Sharp edges are computed before normals, and planes before normals and UVs. The class also picks
 * elements through BVH trees, groups UV islands by union-find, and remaps bones for CPU skinning.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime
{
    /// UnityMesh를 생성하기위해 필요한 정보를 캐쉬하는 데이터이다.
    public class EdMeshCache
    {
        /// <summary>
        /// Sorted IDs of live vertices that have no edge. UpdatePositionNormalCache rebuilds it
        /// each pass by adding newly loose vertices and dropping ones that gained an edge.
        /// </summary>
        public List<int> OnlyVertices = new List<int>();
        /// <summary>
        /// Sorted IDs of live edges that have no loop. UpdateEdgeCache maintains it the same way
        /// OnlyVertices is maintained.
        /// </summary>
        public List<int> OnlyEdges = new List<int>();

        /// <summary>
        /// Mesh whose pools every Sync and Update method reads. It is set once in the constructor;
        /// the Sync methods log an error and return when it is null.
        /// </summary>
        private EdMesh edMesh;

        /// <summary>
        /// Build version this cache last recorded. UpdateCache compares it with the mesh's version
        /// to add hints for what changed, then records the parts it handled.
        /// </summary>
        private EdBuildVersion buildVersion;

        /// <summary>
        /// Ray length that means no hit: pick methods start with this distance and report success
        /// only when a closer hit brought the result below it.
        /// </summary>
        private static readonly float MaxDistance = 10000.0f;

        /// <summary>
        /// Box around all live vertex positions, reset and rebuilt in UpdatePositionNormalCache by
        /// merging one box per parallel range.
        /// </summary>
        public AABB bounds;
        /// <summary>
        /// Length the vertex hint array was grown to, taken from VertexPool.ArrayCapacity; it also
        /// sizes AnimatedVertexPositions.
        /// </summary>
        public int VertexCacheSize;
        /// <summary>
        /// Per-vertex dirty flags indexed by vertex ID; new slots are filled with 0xFF so they
        /// start dirty.
        /// </summary>
        public EdVertexHint[] VertexUpdateHint;

        /// 캐쉬는 m_EdgePool.usedEdgeIDs만큼만 확장되어지는데 그 때 당시, pool의 크기이다.
        public int EdgeCacheSize;
        /// <summary>
        /// Per-edge sharpness indexed by edge ID, written by UpdateEdgeCache and read by the normal
        /// pass to split smoothing fans around a vertex.
        /// </summary>
        public bool[] SharpEdge;
        /// <summary>
        /// Per-edge dirty flags; SharpEdge is recomputed only for edges whose Indices flag is set.
        /// </summary>
        public EdEdgeHint[] EdgeUpdateHint;

        /// m_LoopPool.usedLoopIDs만큼만 확장되기 때문에 확장일 때, m_LoopPool.usedLoopID 크기를 기록해둔다.
        public int LoopCacheSize;
        /// m_LoopPool에서 Vertex ID로만 들어있는 것을 Vertex 위치좌표로 캐쉬한 정보이다.
        public Vector3[] LoopPositions; //pos
        /// <summary>
        /// Per-loop normals, averaged over face planes except across sharp edges; ExtraBuild may
        /// then apply custom normal data to them.
        /// </summary>
        public Vector3[] LoopNormals;
        /// <summary>
        /// One array per UV channel, indexed by loop ID. SyncLoopCachePool always allocates channel
        /// 0; the other channels have an array only while enabled and are null otherwise.
        /// </summary>
        public Vector2[][] LoopUVs = new Vector2[8][];
        /// <summary>
        /// Enabled state per UV channel as read on the last loop or face sync; entry 0 is forced
        /// true.
        /// </summary>
        private bool[] uvPoolEnabled = new bool[8];
        /// <summary>
        /// Per-loop colors copied from each loop's vertex, then overridden per face by face color
        /// data in ExtraBuild.
        /// </summary>
        public Color[] LoopColors;
        /// <summary>
        /// Per-loop copies of vertex bone weights, still holding the original bone indices;
        /// SortedBoneWeight remaps them to bindBones order.
        /// </summary>
        public BoneWeight[] LoopBoneWeights;

        /// <summary>
        /// Per-loop dirty flags. Each update pass clears only its own flag, so one loop can be
        /// dirty for UVs while clean for positions.
        /// </summary>
        public EdLoopHint[] LoopUpdateHint;
        [Obsolete]
        public int[] LoopUVRadial; // 방사 루프를 갖는 사면 형태에서의 4개의 UV를 어떤 3각면을 새로 만들어야 하는가를 정해준다
        [Obsolete]
        public int[] UVLoopRadialStart; // LoopUVRadial의 UVLoop 고리들마다 시작 offset을 담고 있는 배열

        //face caches
        public int FaceCacheSize;
        [NonSerialized]
        private PlaneEx[] planes;
        [NonSerialized]
        private AABB[] boundBoxes;
        [NonSerialized]
        private AABB[] uvBoundBoxes;
        private Dictionary<int, (int ChannelID, List<int> faceIDs)> uvIslandFaceIDs = new Dictionary<int, (int ChannelID, List<int> faceIDs)>();
        /// <summary>
        /// Per-face dirty flags for plane, bound box, UV bound box, triangles and UV island; grown
        /// with a 0xFF fill like the other hint arrays.
        /// </summary>
        EdFaceHint[] FaceUpdateHint;

        /// <summary>
        /// Triangle indices for faces of up to four vertices, six slots per face starting at faceID
        /// * 6; a triangle uses only the first three.
        /// </summary>
        int[] triangleIndices;
        /// <summary>
        /// Per-face value taken from Triangulate's outTriangleLength. The readers treat values up
        /// to 4 as using the six-slot buffer and larger ones as using the n-gon list.
        /// </summary>
        int[] vertexNums;
        /// <summary>
        /// Per-face index lists for faces that Triangulate could not handle; null for faces stored
        /// in triangleIndices.
        /// </summary>
        private TriangleIndices[] nGonTriangleIndices;
        /// 캐쉬는 m_UVPool.so.GetArrayCapacity()만큼만 확장되어지는데 그 때 당시, pool의 크기이다.
        public int UVCacheSize;

        /// <summary>
        /// Per UV channel and per face: the UV ID of the face's first loop, stored as the face's
        /// island seed by UpdateAllUVIslandNew.
        /// </summary>
        private int[][] faceUVIslandIDArray = new int[8][];
        /// <summary>
        /// Union-find parent array indexed by UV ID; an entry equal to its own index is an island
        /// root.
        /// </summary>
        private int[] uvIslandIDSortArray; //for UnionFind Algorithm
        private int[] uvFaceIDs;

        /// 간접 본애니메이션 정보 디자인 영역에서 수정할 필요없이 모델러에서 소스있는 애니메이션을 같이 제작할 수 있게 해줬는데
        /// 이 때, 모델러의 localToWorldTransform을 갖고 옴. EditableMesh.localToWorldMatrix 참고
        private Transform modelerTransform;
        /// 원래 EditableMesh만 m_BindBones를 Transform으로 갖고 있었는데, 그래서 EditableMesh의 Transform 이름을 애니메이션의 Root와 같이 넣어줬다.
        /// 그런데 별도로 애니메이션을 사용할 때는 EditableMesh와 BindBone의 Root인 Transform이 다를 수 있기 때문에
        /// 때문에 캐쉬에서 별도로 저장
        private Transform animationRoot;
        /// 스킨드메시 정보(본애니메이션)
        private Transform skinnedMeshRendererRoot;
        /// <summary>
        /// Compact list of bone transforms used by live vertices, in ascending order of their
        /// original bone index.
        /// </summary>
        private Transform[] bindBones;
        /// <summary>
        /// Bind pose matrices, parallel to bindBones.
        /// </summary>
        private Matrix4x4[] bindBonesPose;
        /// <summary>
        /// Maps an original bone index found in vertex weights to its position in bindBones.
        /// </summary>
        private Dictionary<int, int> bindBoneIndices = new Dictionary<int, int>();
        /// <summary>
        /// Version the animated positions were last computed for; compared with the mesh version to
        /// decide whether to skin again.
        /// </summary>
        private EdBuildVersion animatedBuildVersion;
        /// <summary>
        /// CPU-skinned vertex positions indexed by vertex ID, sized to VertexCacheSize.
        /// </summary>
        private Vector3[] AnimatedVertexPositions;

        /// 노말을 수정하는데 vertex를 갱신한 다음에 할 수 있게 하기위해서 external 노말을 수정하면
        /// 해당 애드온이 영향을 미치는 pool을 true로
        public bool[] ExtraNormalUpdate;

        /// 핫스팟을 Modify핸들에서 추가하고 갱신하는 타이밍을 맞추기 위해서 사용
        public bool[] ExtraHotspotUpdate;

#pragma warning disable 612
        [Obsolete("안쓰는듯")]
        public Vector3[] FourTimesLoopPositions;
#pragma warning restore 612

        private bool isUnwrappedFaceCache;
        private bool isUpdated = false;

        /// <summary>
        /// Version the BVH trees were last built for; BuildBVH rebuilds only when the mesh version
        /// differs from it.
        /// </summary>
        private EdBuildVersion edBuildVersion;

        //elements id 를 리스트로 뽑고 리스트 순서대로 bounding box 들을 order 정렬해서 건저냄.
        private BvhBuildHint bvhBuildHint;
        /// <summary>
        /// One BVH per element kind. Picks traverse these trees, so they must be built or refitted
        /// after the geometry changes.
        /// </summary>
        private BVHNodeManager vertexNodeManager = new VertexBVHNodeManager();
        private BVHNodeManager edgeNodeManager = new EdgeBVHNodeManager();
        private BVHNodeManager faceNodeManager = new FaceBVHNodeManager();

        // Profiling
        private System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Ray origin projected to screen with z set to zero, stored by the edge and vertex pick
        /// methods.
        /// </summary>
        public Vector3 point = Vector3.zero;

        /// <summary>
        /// Scratch list of the IDs on the path walked by GetUVsUVIslandID. It is shared between
        /// calls, so finds must not run at the same time.
        /// </summary>
        private List<int> uvIslandShorterQueue = new List<int>();

        /// <summary>
        /// Clear resets the face arrays and the sizes but leaves the vertex, loop and edge hint
        /// arrays null. The first UpdateCache therefore forces a full rebuild.
        /// </summary>
        public EdMeshCache(EdMesh inEdMesh)
        {
            this.edMesh = inEdMesh;
            Clear();
        }

        /// <summary>
        /// Shrinks the face data to empty arrays and zeroes the edge, loop and UV sizes, so the
        /// next Sync call sees a capacity above zero and reallocates. VertexCacheSize and the loop
        /// and edge arrays keep their contents until that resize.
        /// </summary>
        public void Clear()
        {
            FaceCacheSize = 0;
            boundBoxes = new AABB[0];
            uvBoundBoxes = new AABB[0];

            triangleIndices = new int[0];
            FaceUpdateHint = new EdFaceHint[0];
            vertexNums = new int[0];

            uvIslandIDSortArray = new int[0];
            planes = new PlaneEx[0];

            nGonTriangleIndices = new TriangleIndices[0];

            EdgeCacheSize = 0;
            LoopCacheSize = 0;
            UVCacheSize = 0;
        }

        /// <summary>
        /// Does exactly what Clear does.
        /// </summary>
        public void Initailize()
        {
            Clear();
        }

        /// <summary>
        /// Deep-copies the n-gon triangle lists into destPool through TriangleIndices.Clone,
        /// keeping null entries null; no other member of destPool is written.
        /// </summary>
        public void Clone(EdMeshCache destPool)
        {
            destPool.nGonTriangleIndices = new TriangleIndices[nGonTriangleIndices.Length];

            for (int i = 0; i < nGonTriangleIndices.Length; ++i)
            {
                if (nGonTriangleIndices[i] != null)
                {
                    destPool.nGonTriangleIndices[i] = nGonTriangleIndices[i].Clone();
                }
                else
                {
                    destPool.nGonTriangleIndices[i] = null;
                }
            }
        }

        /// <summary>
        /// Grows VertexUpdateHint to the vertex pool capacity. It also runs when the array length
        /// disagrees with VertexCacheSize, and then resizes the array to the capacity. Example:
        /// length 100 and capacity 160 give a 160-entry array whose slots 100 to 159 are set to
        /// 0xFF.
        /// </summary>
        private void SyncVertexCachePool()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. this.edMesh is null");
                return;
            }

            int newCacheSize = edMesh.VertexPool.ArrayCapacity;
            if (newCacheSize > VertexCacheSize || VertexUpdateHint == null || VertexUpdateHint.Length != VertexCacheSize)
            {
                VertexCacheSize = newCacheSize;
                int prevCacheSize = VertexUpdateHint?.Length ?? 0;

                Array.Resize(ref VertexUpdateHint, VertexCacheSize);
                // New slots get every flag bit of the low byte set, so the next update treats
                // those vertices as dirty.
                UMXArray.Array.Fill(VertexUpdateHint, (EdVertexHint)0xFF, prevCacheSize, VertexCacheSize - prevCacheSize);
            }
        }

        /// <summary>
        /// Sizes the union-find parent array to the UV pool capacity. New slots hold zero until
        /// ResetUVSortArray writes each index into itself.
        /// </summary>
        private void SyncUVCachePool()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. this.edMesh is null");
                return;
            }

            int newCacheSize = edMesh.UVPool.ArrayCapacity;
            if (newCacheSize > UVCacheSize || uvIslandIDSortArray == null || uvIslandIDSortArray.Length != UVCacheSize)
            {
                UVCacheSize = newCacheSize;
                Array.Resize(ref uvIslandIDSortArray, UVCacheSize);
            }
        }

        /// <summary>
        /// Grows every per-loop array to the loop pool capacity, then keeps the arrays of UV
        /// channels 1 and up in step with which channels are enabled.
        /// </summary>
        private void SyncLoopCachePool()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. this.edMesh is null");
                return;
            }

            int newCacheSize = edMesh.LoopPool.ArrayCapacity;

            bool uvPoolChanged = false;
            if (newCacheSize > LoopCacheSize || LoopUpdateHint == null || LoopUpdateHint.Length != LoopCacheSize)
            {
                LoopCacheSize = newCacheSize;

                // The old length is read before resizing, so only the new tail is marked dirty and
                // existing loops keep their flags.
                int prevCacheSize = LoopUpdateHint?.Length ?? 0;
                Array.Resize(ref LoopPositions, LoopCacheSize);
                Array.Resize(ref LoopNormals, LoopCacheSize);
                Array.Resize(ref LoopColors, LoopCacheSize);
                Array.Resize(ref LoopBoneWeights, LoopCacheSize);

                Array.Resize(ref LoopUVs[0], LoopCacheSize);
                Array.Resize(ref LoopUpdateHint, LoopCacheSize);
                UMXArray.Array.Fill(LoopUpdateHint, (EdLoopHint)0xFF, prevCacheSize, LoopCacheSize - prevCacheSize);
                Array.Resize(ref ExtraNormalUpdate, LoopCacheSize);
                // A resize forces the extra-channel pass below, so enabled channels also grow to
                // the new size.
                uvPoolChanged = true;
            }

            // Channel 0 is always treated as enabled; channels 1 and up follow the loop pool's
            // multi-UV switches.
            uvPoolEnabled[0] = true;
            for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
            {
                uvPoolEnabled[i] = edMesh.LoopPool.GetMultiUVEnabled(i);
            }
            if (!uvPoolChanged)
            {
                for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                {
                    // XOR is true when a channel is enabled but has no array, or is disabled but
                    // still has one.
                    if (uvPoolEnabled[i] ^ (LoopUVs[i] != null))
                    {
                        uvPoolChanged = true;
                        break;
                    }
                }
            }
            // Enabled channels are resized and keep their values; disabled channels drop their
            // array, so IsUVEnable and the UV pass skip them.
            if (uvPoolChanged)
            {
                for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                {
                    if (uvPoolEnabled[i])
                    {
                        Array.Resize(ref LoopUVs[i], LoopCacheSize);
                    }
                    else
                    {
                        LoopUVs[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Grows SharpEdge and EdgeUpdateHint to the edge pool capacity and marks new slots dirty.
        /// Unlike the other Sync methods, it runs only when the pool grew or the hint array is
        /// null.
        /// </summary>
        private void SyncEdgeCachePool()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. EdMesh is null");
                return;
            }

            int newCacheSize = edMesh.EdgePool.ArrayCapacity;
            if (newCacheSize > EdgeCacheSize || EdgeUpdateHint == null)
            {
                EdgeCacheSize = newCacheSize;

                int prevCacheSize = EdgeUpdateHint?.Length ?? 0;
                Array.Resize(ref SharpEdge, EdgeCacheSize);
                Array.Resize(ref EdgeUpdateHint, EdgeCacheSize);
                UMXArray.Array.Fill(EdgeUpdateHint, (EdEdgeHint)0xFF, prevCacheSize, EdgeCacheSize - prevCacheSize);
            }
        }

        /// <summary>
        /// Reports whether the face arrays are smaller than the face pool, and logs an error when
        /// they are. It never resizes, so callers such as UpdateFaceTriangle depend on
        /// SyncFaceCachePool having run first.
        /// </summary>
        private bool CheckFaceCache()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. EdMesh is null");
                return false;
            }

            var needUpdate = edMesh.FacePool.ArrayCapacity > FaceCacheSize ||
                FaceUpdateHint == null ||
                FaceUpdateHint.Length != FaceCacheSize;

            if (needUpdate)
            {
                Debug.LogError("Require Update Face Cache but not.");
            }
            return needUpdate;
        }

        /// <summary>
        /// Grows all per-face arrays to the face pool capacity, then matches the per-channel island
        /// arrays to the enabled UV channels.
        /// </summary>
        public void SyncFaceCachePool()
        {
            if (edMesh == null)
            {
                Debug.LogError("Wrong Cache. EdMesh is null");
                return;
            }

            int newCacheSize = edMesh.FacePool.ArrayCapacity;

            bool uvPoolChanged = false;
            if (newCacheSize > FaceCacheSize || FaceUpdateHint == null || FaceUpdateHint.Length != FaceCacheSize)
            {
                FaceCacheSize = newCacheSize;
                int prevCacheSize = FaceUpdateHint?.Length ?? 0;
                Array.Resize(ref planes, FaceCacheSize);
                Array.Resize(ref boundBoxes, FaceCacheSize);
                Array.Resize(ref uvBoundBoxes, FaceCacheSize);
                Array.Resize(ref FaceUpdateHint, FaceCacheSize);

                //triangleIndices는 면의 갯수 * 2 삼각형의 갯수만큼 할당.
                Array.Resize(ref triangleIndices, FaceCacheSize * 6);
                Array.Resize(ref vertexNums, FaceCacheSize);

                Array.Resize(ref nGonTriangleIndices, FaceCacheSize);

                // Channel 0's island array always follows FaceCacheSize; channels 1 and up are
                // handled below.
                Array.Resize(ref faceUVIslandIDArray[0], FaceCacheSize);
                Array.Resize(ref ExtraHotspotUpdate, FaceCacheSize);
                UMXArray.Array.Fill(FaceUpdateHint, (EdFaceHint)0xFF, prevCacheSize, FaceCacheSize - prevCacheSize);
            }

            uvPoolEnabled[0] = true;
            for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
            {
                uvPoolEnabled[i] = edMesh.LoopPool.GetMultiUVEnabled(i);
            }
            if (!uvPoolChanged)
            {
                for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                {
                    // A channel is reallocated when its enabled state and the presence of its
                    // array disagree. It is also reallocated when its array is shorter than
                    // FaceCacheSize because the face arrays grew after it was allocated.
                    if (uvPoolEnabled[i] ^ (faceUVIslandIDArray[i] != null))
                    {
                        uvPoolChanged = true;
                        break;
                    }
                    else if (faceUVIslandIDArray[i] != null && faceUVIslandIDArray[i].Length < FaceCacheSize)
                    {
                        uvPoolChanged = true;
                        break;
                    }
                }
            }
            if (uvPoolChanged)
            {
                for (int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                {
                    if (uvPoolEnabled[i])
                    {
                        Array.Resize(ref faceUVIslandIDArray[i], FaceCacheSize);
                    }
                    else
                    {
                        faceUVIslandIDArray[i] = null;
                    }
                }
            }
        }

        /// <summary>
        /// Brings every cache array up to the current pool capacities without recomputing any
        /// cached values.
        /// </summary>
        public void SyncAllCachePool()
        {
            SyncVertexCachePool();
            SyncLoopCachePool();
            SyncEdgeCachePool();
            SyncFaceCachePool();
            SyncUVCachePool();
        }

        /// 모델러에서 하고 있는 모든 캐쉬를 업데이트.
        public void UpdateAllCache()
        {
            // The arrays must be sized before MeshCacheBuild writes into them by element ID.
            SyncAllCachePool();
            MeshCacheBuild();
        }

        /// <summary>
        /// With skipUpdate false, the plane is recomputed first when its Plane flag is set. The
        /// parallel normal pass passes true, so it only reads planes already computed by
        /// UpdateAllPlanes.
        /// </summary>
        public PlaneEx GetPlane(int id, bool skipUpdate = false)
        {
            if (!skipUpdate)
            {
                UpdatePlane(id);
            }
            return planes[id];
        }

        /// <summary>
        /// Copies the three indices of one triangle of a face into getTriangleIndices at destIndex.
        /// Example: face 5 and index 1 read triangleIndices[33..35]. Faces with more than four
        /// vertices read from their n-gon list instead, and nothing is copied when that list is
        /// null.
        /// </summary>
        public void GetTriangeIndexRange(int id, int index, ref int[] getTriangleIndices, int destIndex = 0)
        {
            UpdateFaceTriangle(id);
            if (vertexNums[id] <= 4)
            {
                Array.Copy(triangleIndices, id * 6 + index * 3, getTriangleIndices, destIndex, 3);
                return;
            }

            if (nGonTriangleIndices[id] != null)
            {
                Array.Copy(nGonTriangleIndices[id].indices, index * 3, getTriangleIndices, destIndex, 3);
            }
        }

        /// <summary>
        /// Copies all triangle indices of a face and returns how many were written. That is 6 for a
        /// quad, 3 when vertexNums is below 4, the n-gon list length otherwise, or 0 when no list
        /// exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetTriangeIndexRange(int id, ref int[] getTriangleIndices, int destIndex)
        {
            UpdateFaceTriangle(id);
            if (vertexNums[id] <= 4)
            {
                int len = vertexNums[id] == 4 ? 6 : 3;
                Array.Copy(triangleIndices, id * 6, getTriangleIndices, destIndex, len);
                return len;
            }

            if (nGonTriangleIndices[id] != null)
            {
                int[] indices = nGonTriangleIndices[id].indices;
                Array.Copy(indices, 0, getTriangleIndices, destIndex, indices.Length);
                return indices.Length;
            }
            return 0;
        }

        public AABB Bounds { get { return bounds; } }

        /// <summary>
        /// Recomputes the face box when its BoundBox flag is set, then returns it.
        /// </summary>
        public AABB GetBoundBox(EdMesh edMesh, int id)
        {
            UpdateBoundBox(id);
            return boundBoxes[id];
        }

        /// <summary>
        /// One box is kept per face for all channels; it holds the channel given on the call that
        /// last cleared the UVBoundBox flag.
        /// </summary>
        public AABB GetUVBoundBox(int id, int uvChannel)
        {
            UpdateUVBoundBox(id, uvChannel);
            return uvBoundBoxes[id];
        }

        public int[] TriangleIndices { get { return triangleIndices; } }

        public int[] VertexNums { get { return vertexNums; } }

        /// <summary>
        /// Triangulates the face first when needed, so vertexNums is current.
        /// </summary>
        public int GetVertexNum(EdMesh edMesh, int id)
        {
            UpdateFaceTriangle(id);
            return vertexNums[id];
        }

        /// <summary>
        /// Looks up the UV ID of the face's entry loop on the channel and returns the island root
        /// of that ID. Returns -1 when the channel is not enabled on the loop pool or the loop has
        /// no UV ID there. Roots are only meaningful after UpdateAllUVIslandNew.
        /// </summary>
        public int GetFaceUVIslandID(int faceID, int uvChannel)
        {
            int entryLoopID = edMesh.FacePool.GetEntryLoopID(faceID);
            EdLoopHelper helper = new EdLoopHelper(edMesh, entryLoopID);
            int id = -1;
            if (edMesh.LoopPool.GetMultiUVEnabled(uvChannel))
            {
                id = helper.GetUVID(uvChannel);
            }

            if (id != -1)
            {
                return GetUVsUVIslandID(id);
            }
            return -1;
        }

        /// <summary>
        /// Returns a read-only view of the faces in the island keyed by the root UV ID, or null for
        /// an unknown ID; the mesh argument is not read.
        /// </summary>
        public IList<int> GetUVIslands(EdMesh edMesh, int islandID)
        {
            if (uvIslandFaceIDs.TryGetValue(islandID, out var faceIDs))
            {
                return faceIDs.faceIDs.AsReadOnly();
            }
            return null;
        }


        public int TriangleIndicesLength { get { return triangleIndices.Length; } }

        public bool IsUnwrappedFaceCache
        {
            get { return isUnwrappedFaceCache; }
            set { isUnwrappedFaceCache = value; }
        }

        /// <summary>
        /// Channel 0 is always reported enabled; other channels use the state saved by the last
        /// loop or face sync.
        /// </summary>
        public bool IsUVEnable(int channel)
        {
            return channel == 0 | uvPoolEnabled[channel];
        }

        public Transform AnimationRoot { get { return animationRoot; } }

        public Transform SkinnedMeshRendererRoot { get { return skinnedMeshRendererRoot; } }

        public Transform[] BindBones { get { return bindBones; } }

        public Matrix4x4[] BindBonesPose { get { return bindBonesPose; } }

        public Dictionary<int, int> BindBoneIndices { get { return bindBoneIndices; } }

        /// <summary>
        /// Produces a bone weight ready for Unity for one loop. Each of the four slots is remapped
        /// from the original bone index to its index in bindBones. A slot with zero weight, index
        /// -1 or a bone missing from bindBoneIndices becomes bone 0 with weight 0. The slots are
        /// then sorted by descending weight, and the total is checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SortedBoneWeight(int loopID, ref BoneWeight sortedBoneWeight)
        {
            var boneWeight = LoopBoneWeights[loopID];
            if (boneWeight.weight0 == 0f || boneWeight.boneIndex0 == -1)
            {
                sortedBoneWeight.boneIndex0 = 0;
                sortedBoneWeight.weight0 = 0;
            }
            else if (bindBoneIndices.TryGetValue(boneWeight.boneIndex0, out var index0))
            {
                sortedBoneWeight.boneIndex0 = index0;
                sortedBoneWeight.weight0 = boneWeight.weight0;
            }
            else
            {
                sortedBoneWeight.boneIndex0 = 0;
                sortedBoneWeight.weight0 = 0;
            }

            if (boneWeight.weight1 == 0f || boneWeight.boneIndex1 == -1)
            {
                sortedBoneWeight.boneIndex1 = 0;
                sortedBoneWeight.weight1 = 0;
            }
            else if (bindBoneIndices.TryGetValue(boneWeight.boneIndex1, out var index1))
            {
                sortedBoneWeight.boneIndex1 = index1;
                sortedBoneWeight.weight1 = boneWeight.weight1;
            }
            else
            {
                sortedBoneWeight.boneIndex1 = 0;
                sortedBoneWeight.weight1 = 0;
            }


            if (boneWeight.weight2 == 0f || boneWeight.boneIndex2 == -1)
            {
                sortedBoneWeight.boneIndex2 = 0;
                sortedBoneWeight.weight2 = 0;
            }
            else if (bindBoneIndices.TryGetValue(boneWeight.boneIndex2, out var index2))
            {
                sortedBoneWeight.boneIndex2 = index2;
                sortedBoneWeight.weight2 = boneWeight.weight2;
            }
            else
            {
                sortedBoneWeight.boneIndex2 = 0;
                sortedBoneWeight.weight2 = 0;
            }


            if (boneWeight.weight3 == 0f || boneWeight.boneIndex3 == -1)
            {
                sortedBoneWeight.boneIndex3 = 0;
                sortedBoneWeight.weight3 = 0;
            }
            else if (bindBoneIndices.TryGetValue(boneWeight.boneIndex3, out var index3))
            {
                sortedBoneWeight.boneIndex3 = index3;
                sortedBoneWeight.weight3 = boneWeight.weight3;
            }
            else
            {
                sortedBoneWeight.boneIndex3 = 0;
                sortedBoneWeight.weight3 = 0;
            }

            // Five compare-and-swap steps on pairs (0,1), (2,3), (0,2), (1,3) and (1,2) sort four
            // values in descending order. Example: weights 0.1, 0.5, 0.3, 0.1 become 0.5, 0.1,
            // 0.3, 0.1 after the first swap and 0.5, 0.3, 0.1, 0.1 after the last.
            if (sortedBoneWeight.weight0 < sortedBoneWeight.weight1)
            {
                float swapBuffer = sortedBoneWeight.weight0;
                sortedBoneWeight.weight0 = sortedBoneWeight.weight1;
                sortedBoneWeight.weight1 = swapBuffer;

                int boneIndexBuffer = sortedBoneWeight.boneIndex0;
                sortedBoneWeight.boneIndex0 = sortedBoneWeight.boneIndex1;
                sortedBoneWeight.boneIndex1 = boneIndexBuffer;
            }

            if (sortedBoneWeight.weight2 < sortedBoneWeight.weight3)
            {
                float swapBuffer = sortedBoneWeight.weight2;
                sortedBoneWeight.weight2 = sortedBoneWeight.weight3;
                sortedBoneWeight.weight3 = swapBuffer;

                int boneIndexBuffer = sortedBoneWeight.boneIndex2;
                sortedBoneWeight.boneIndex2 = sortedBoneWeight.boneIndex3;
                sortedBoneWeight.boneIndex3 = boneIndexBuffer;
            }

            if (sortedBoneWeight.weight0 < sortedBoneWeight.weight2)
            {
                float swapBuffer = sortedBoneWeight.weight0;
                sortedBoneWeight.weight0 = sortedBoneWeight.weight2;
                sortedBoneWeight.weight2 = swapBuffer;

                int boneIndexBuffer = sortedBoneWeight.boneIndex0;
                sortedBoneWeight.boneIndex0 = sortedBoneWeight.boneIndex2;
                sortedBoneWeight.boneIndex2 = boneIndexBuffer;
            }

            if (sortedBoneWeight.weight1 < sortedBoneWeight.weight3)
            {
                float swapBuffer = sortedBoneWeight.weight1;
                sortedBoneWeight.weight1 = sortedBoneWeight.weight3;
                sortedBoneWeight.weight3 = swapBuffer;

                int boneIndexBuffer = sortedBoneWeight.boneIndex1;
                sortedBoneWeight.boneIndex1 = sortedBoneWeight.boneIndex3;
                sortedBoneWeight.boneIndex3 = boneIndexBuffer;
            }

            if (sortedBoneWeight.weight1 < sortedBoneWeight.weight2)
            {
                float swapBuffer = sortedBoneWeight.weight1;
                sortedBoneWeight.weight1 = sortedBoneWeight.weight2;
                sortedBoneWeight.weight2 = swapBuffer;

                int boneIndexBuffer = sortedBoneWeight.boneIndex1;
                sortedBoneWeight.boneIndex1 = sortedBoneWeight.boneIndex2;
                sortedBoneWeight.boneIndex2 = boneIndexBuffer;
            }

            // Dropped slots lower the total, so a weight on a bone missing from bindBoneIndices
            // appears here as a sum below one; the tolerance is 0.00001.
            float weightSum = sortedBoneWeight.weight0 + sortedBoneWeight.weight1 + sortedBoneWeight.weight2 + sortedBoneWeight.weight3;
            if (weightSum != 1f && Mathf.Abs(weightSum - 1f) > 0.00001f)
            {
                Debug.LogError("Weight total is not one.");
                UMLogger.Debug("Weight total is not one.", "Rigging");
            }
            // Checks the descending order left by the swaps above.
            if (sortedBoneWeight.weight0 < sortedBoneWeight.weight1 ||
                sortedBoneWeight.weight1 < sortedBoneWeight.weight2 ||
                sortedBoneWeight.weight2 < sortedBoneWeight.weight3)
            {
                Debug.LogError("Weight sort is wrong.");
                UMLogger.Debug("Weight total is not one.", "Rigging");
            }
        }

        public bool IsUpdated => isUpdated;

        /// <summary>
        /// Rebuilds the face box from its vertex positions when the BoundBox flag is set, clearing
        /// the flag first. Only the outer loop ring is walked, so hole loops do not widen the box.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateBoundBox(int faceID)
        {
            SyncFaceCachePool();
            if ((FaceUpdateHint[faceID] & EdFaceHint.BoundBox) == EdFaceHint.BoundBox)
            {
                FaceUpdateHint[faceID] &= ~EdFaceHint.BoundBox;
                boundBoxes[faceID].Reset();

                int entryLoop = edMesh.FacePool.GetEntryLoopID(faceID);
                int loopID = entryLoop;
                {
                    int tailLoop = -1;
                    int nextLoop;
                    // Visits each loop of the ring once. tailLoop starts at -1 and takes each next
                    // ID, so the walk stops after the step whose next loop is the entry loop.
                    // Example: ring A, B, C adds A, B and C, then stops when C's next is A.
                    for (; entryLoop != tailLoop; tailLoop = nextLoop)
                    {
                        boundBoxes[faceID].Add(edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopID)));
                        nextLoop = edMesh.LoopPool.GetLoopNextID(loopID);
                        loopID = nextLoop;
                    }
                }
            }
        }

        /// <summary>
        /// Recomputes the face's UV box on the channel when the UVBoundBox flag is set. A face not
        /// unwrapped on that channel is left with a reset, empty box.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateUVBoundBox(int faceID, int uvChannel)
        {
            SyncFaceCachePool();

            if (EdFaceHintExtensions.ResetHint(ref FaceUpdateHint[faceID], EdFaceHint.UVBoundBox))
            {
                uvBoundBoxes[faceID].Reset();
                if (edMesh.FacePool.GetUnwrappedChannel(faceID, uvChannel))
                {
                    int entryLoop = edMesh.FacePool.GetEntryLoopID(faceID);
                    int loopID = entryLoop;
                    {
                        int tailLoop = -1;
                        int nextLoop;
                        for (; entryLoop != tailLoop; tailLoop = nextLoop)
                        {
                            uvBoundBoxes[faceID].Add(edMesh.UVPool.GetUV(edMesh.LoopPool.GetMultiUVChannelUVID(loopID, uvChannel)));
                            nextLoop = edMesh.LoopPool.GetLoopNextID(loopID);
                            loopID = nextLoop;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Triangulates a face without touching the cache. Triangulate writes up to six indices
        /// into a fresh buffer; when it reports failure, the face is triangulated as an n-gon
        /// instead. The count is 2 when outTriangleLength is 4 and 1 otherwise.
        /// </summary>
        public static void GetTriangulate(EdMesh edMesh, int faceID, out int[] stereoTriangles, out int outTriangleCount)
        {
            int[] t4 = new int[6];
            //Triangle을 나누는 과정에서 면의 정점 갯수들이  get out hit 라인등의 이유로 현재 면의 정점 갯수들과 바뀌는 경우가 있는 것 같아 구루처럼 직접 이 면이 triangle인지 ngon인지 체크해서 다시 triangle을 만들어준다.
            if (!Triangulator.Triangulate(edMesh, faceID, 0, ref t4, out var outTriangleLength))
            {
                int[] triangleIndices;
                Triangulator.TriangulateNGon(edMesh, faceID, out triangleIndices);
                stereoTriangles = triangleIndices;
                outTriangleCount = triangleIndices.Length / 3;
            }
            else
            {
                stereoTriangles = t4;
                outTriangleCount = outTriangleLength == 4 ? 2 : 1;
            }
        }

        /// <summary>
        /// Rebuilds a face's triangles when its Triangles flag is set. Triangles and quads go into
        /// the shared buffer at faceID * 6; other faces get their own list, which replaces or
        /// creates the n-gon entry. After a successful Triangulate any n-gon entry is dropped, so
        /// readers never see old n-gon indices. Parallel loops call this, and each call writes only
        /// its own face's slots.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void UpdateFaceTriangle(int faceID)
        {
            CheckFaceCache();
            if (EdFaceHintExtensions.ResetHint(ref FaceUpdateHint[faceID], EdFaceHint.Triangles))
            {
                int outTriangleLength;
                {
                    if (!Triangulator.Triangulate(edMesh, faceID, 6 * faceID, ref triangleIndices, out outTriangleLength))
                    {
                        int[] outTriangleIndices;
                        Triangulator.TriangulateNGon(edMesh, faceID, out outTriangleIndices);
                        if (nGonTriangleIndices[faceID] != null)
                        {
                            nGonTriangleIndices[faceID].indices = outTriangleIndices;
                        }
                        else
                        {
                            nGonTriangleIndices[faceID] = new TriangleIndices() { indices = outTriangleIndices };
                        }
                    }
                    else
                    {
                        if (nGonTriangleIndices[faceID] != null) //ngon만 있어야 하는데 1성분이 있으면.
                            nGonTriangleIndices[faceID] = null;
                    }
                    // Stored in both branches, because readers use this value to choose between
                    // the six-slot buffer and the n-gon list.
                    vertexNums[faceID] = outTriangleLength;
                }
            }
        }

        public void UpdateAllFaceCachces()
        {
        }

        /// <summary>
        /// Sizes the face arrays once, because UpdateFaceTriangle only checks them, then
        /// triangulates all live faces in parallel ranges.
        /// </summary>
        public void UpdateAllTriangles()
        {
            SyncFaceCachePool();
            var facePool = edMesh.FacePool;
            var faces = facePool.Faces;

            if (faces.Length > 0)
            {
                UMXParallel.ForEach(Partitioner.Create(0, faces.Length),
                    (range, faceState) =>
                    {
                        for (int faceid = range.Item1; faceid < range.Item2; faceid++)
                        {
                            if (facePool.IsAlive(faceid))
                            {
                                UpdateFaceTriangle(faceid);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Recomputes the planes of live faces whose Plane flag is set, in parallel; returns at
        /// once when the face array is null or empty.
        /// </summary>
        public void UpdateAllPlanes()
        {
            SyncFaceCachePool();
            var facepool = edMesh.FacePool;
            var faces = facepool.Faces;

            if (faces == null || faces.Length == 0)
            {
                return;
            }

            UMXParallel.ForEach(Partitioner.Create(0, faces.Length),
                (range, faceState) =>
                {
                    for (int faceid = range.Item1; faceid < range.Item2; faceid++)
                    {
                        if (facepool.Headers[faceid].alive)
                        {
                            UpdatePlane(faceid);
                        }
                    }
                });
        }

        /// <summary>
        /// Testing and clearing the Plane flag keeps a plane from being recomputed twice. This
        /// method does not sync the face arrays, so the caller must already have done so.
        /// </summary>
        public void UpdatePlane(int faceID)
        {
            if (EdFaceHintExtensions.ResetHint(ref FaceUpdateHint[faceID], EdFaceHint.Plane))
            {
                UpdatePlaneImpl(faceID);
            }
        }

        /// <summary>
        /// Forwards to UpdatePlane(id); the mesh and hint plane arguments are not read.
        /// </summary>
        public void UpdatePlane(EdMesh edMesh, int id, PlaneEx hintPlane)
        {
            UpdatePlane(id);
        }

        /// <summary>
        /// 최대 법선 방향의 2D 평면 투영 축을 반환합니다. (0: X, 1: Y, 2: Z)
        /// </summary>
        /// <param name="normal">면의 법선벡터(Unity 내장 PlaneEx.Normal 사용 가능)</param>
        /// <returns>0: X, 1: Y, 2: Z</returns>
        private int GetProjectionAxis(Vector3 normal)
        {
            // Picks the axis with the largest absolute normal component. A tie is not a strict
            // maximum, so it falls through to Z. Example: normal (1, 1, 0) returns 2.
            Vector3 absn = new Vector3(Mathf.Abs(normal.x), Mathf.Abs(normal.y), Mathf.Abs(normal.z));
            if (absn.x > absn.y && absn.x > absn.z) return 0;
            if (absn.y > absn.x && absn.y > absn.z) return 1;
            return 2;
        }

        /// <summary>
        /// 나머지 축(2D 평면)에 대한 부호 있는 면적을 계산합니다.
        /// </summary>
        /// <param name="vertices">N각형의 꼭지점 배열</param>
        /// <param name="projectionAxis">투영 축 번호 (0: X, 1: Y, 2: Z)</param>
        /// <returns></returns>
        private float GetSigned2DArea(Vector3[] vertices, int projectionAxis)
        {
            // Shoelace sum of the polygon projected by dropping the chosen axis, then halved.
            // Example: square (0,0), (1,0), (1,1), (0,1) on axis 2 sums 0 + 1 + 1 + 0 = 2 and
            // returns 1; reversing the vertex order gives -1.
            float area = 0f;
            int count = vertices.Length;

            for (int i = 0; i < count; i++)
            {
                Vector3 current = vertices[i];
                // The modulo closes the polygon by pairing the last vertex with the first.
                Vector3 next = vertices[(i + 1) % count];

                if (projectionAxis == 0)
                {
                    // Y, Z 평면 투영
                    area += (current.y * next.z - current.z * next.y);
                }
                else if (projectionAxis == 1)
                {
                    // X, Z 평면 투영
                    area += (current.x * next.z - current.z * next.x);
                }
                else
                {
                    // X, Y 평면 투영
                    area += (current.x * next.y - current.y * next.x);
                }
            }
            return area * 0.5f;
        }

        /// <summary>
        /// Computes the face plane as a Newell normal through the average of the outer ring's
        /// vertex positions. If the float normal is tiny, it is recomputed in double precision. If
        /// that is also near zero, the cross product at the first usable corner is taken, and
        /// Vector3.forward is used when no corner works.
        /// </summary>
        private void UpdatePlaneImpl(int id)
        {
            //Plane - Newells method
            // 모델러의 guessedNormal때문에 면을 생성하는 로직마다 planeNormal이 달라지기 때문에 일정하게 맞춰주기 위해 기존 guessedNormal방식을 사용하지않고
            // 다시 set한다.
            int loopID = edMesh.FacePool.GetEntryLoopID(id);
            // firstLoop and secondLoop walk the ring as consecutive pairs, ending on the pair that
            // closes back to the entry loop.
            EdLoopHelper firstLoop = new EdLoopHelper(edMesh, loopID);
            EdLoopHelper secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(loopID));

            Vector3 centerPoint = Vector3.zero;
            Vector3 planeNormal = Vector3.zero;
            int centerPointCount = 0;
            int buildPlaneCount = 0;
            // The bound of 1000 steps keeps a broken ring from looping forever; a longer ring
            // contributes only its first 1000 edges.
            for (int i = 0; i < 1000; ++i)  //infinity loop defense
            {
                Vector3 first = firstLoop.VertexPos;
                Vector3 second = secondLoop.VertexPos;
                centerPoint += firstLoop.VertexPos;
                ++centerPointCount;

                // Newell terms: each edge adds twice its projected signed area to each axis.
                // Example: triangle (0,0,0), (1,0,0), (0,1,0) gives z terms 0, 1 and 0 and x and y
                // terms of 0, so the normal is (0,0,1). Counter-clockwise order faces +Z.
                planeNormal.x += (first.y - second.y) * (first.z + second.z);
                planeNormal.y += (first.z - second.z) * (first.x + second.x);
                planeNormal.z += (first.x - second.x) * (first.y + second.y);
                ++buildPlaneCount;

                if (loopID == secondLoop.GetID())
                {
                    break;
                }
                firstLoop = secondLoop;
                secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(firstLoop.GetID()));
            }

            if (buildPlaneCount > 0)
            {
                // A squared length under 0.001 means the face is tiny or its area cancels out, and
                // float rounding can then decide the direction, so the sum is redone in doubles.
                if (planeNormal.sqrMagnitude < 0.001f)   // 아무런 축에도 정렬되지 않은 경우(Sliver Case)
                {
                    firstLoop = new EdLoopHelper(edMesh, loopID);
                    secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(loopID));
                    buildPlaneCount = 0;
                    Vector3d centerPointD = Vector3d.zero;
                    Vector3d planeNormalD = Vector3d.zero;

                    for (int i = 0; i < 1000; ++i)  //infinity loop defense
                    {
                        centerPointD += new Vector3d(firstLoop.VertexPos);

                        var firstPos = new Vector3d(firstLoop.VertexPos);
                        var secondPos = new Vector3d(secondLoop.VertexPos);

                        planeNormalD.x += (firstPos.y - secondPos.y) * (firstPos.z + secondPos.z);
                        planeNormalD.y += (firstPos.z - secondPos.z) * (firstPos.x + secondPos.x);
                        planeNormalD.z += (firstPos.x - secondPos.x) * (firstPos.y + secondPos.y);

                        ++buildPlaneCount;
                        if (loopID == secondLoop.GetID())
                        {
                            break;
                        }
                        firstLoop = secondLoop;
                        secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(firstLoop.GetID()));
                    }

                    // The double normal is accepted when its squared length exceeds 0.000001. The
                    // center divides the double sum by the count from the first pass, which
                    // visited the same loops.
                    if (planeNormalD.sqrMagnitude > 0.000001) // Degnerated case defense
                    {
                        planes[id] = new PlaneEx((Vector3)planeNormalD.normalized, (Vector3)(centerPointD / centerPointCount));
                        return;
                    }

                    {
                        firstLoop = new EdLoopHelper(edMesh, loopID);
                        var prevLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopPrevID(loopID));
                        secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(loopID));
                        for (int i = 0; i < 1000; ++i)  //infinity loop defense
                        {
                            centerPoint += firstLoop.VertexPos;
                            ++centerPointCount;

                            var first = secondLoop.VertexPos - firstLoop.VertexPos;
                            var second = prevLoop.VertexPos - firstLoop.VertexPos;
                            // Skips corners whose edge vectors have a dot product with magnitude
                            // 0.99999 or more, then keeps the first cross product whose squared
                            // length exceeds 0.001.
                            if (Mathf.Abs(Vector3.Dot(first, second)) < 0.99999f)
                            {
                                planeNormal = Vector3.Cross(first, second);

                                if (planeNormal.sqrMagnitude > 0.001f)
                                {
                                    break;
                                }
                            }

                            if (loopID == secondLoop.GetID())
                            {
                                break;
                            }

                            prevLoop = firstLoop;
                            firstLoop = secondLoop;
                            secondLoop = new EdLoopHelper(edMesh, edMesh.LoopPool.GetLoopNextID(firstLoop.GetID()));
                        }

                        // When no corner gives a usable normal, Vector3.forward is used, so the
                        // plane always gets a unit-length direction.
                        if (planeNormal.sqrMagnitude < 0.001f) //All degnerated case
                        {
                            planeNormal = Vector3.forward;
                        }
                    }
                }
                // Normalizes the float result; both the normal case and the corner fallback reach
                // this line.
                planes[id] = new PlaneEx(planeNormal.normalized, centerPoint / centerPointCount);
            }
        }

        /// <summary>
        /// Drops the bone remap and the binding. Until UpdateBoneIndices runs again,
        /// SortedBoneWeight maps every weight to bone 0 with weight 0, and
        /// DetectTransformHasChanged returns false.
        /// </summary>
        public void ClearBoneIndices()
        {
            bindBoneIndices.Clear();
            skinnedMeshRendererRoot = null;
            bindBones = null;
            bindBonesPose = null;
        }

        /// 간접 본애니메이션 정보 디자인 영역에서 수정할 필요없이 모델러에서 소스있는 애니메이션을 같이 제작할 수 있게 해줬는데
        /// 이 때, 모델러의 localToWorldTransform을 갖고 옴. EditableMesh.localToWorldMatrix 참고
        /// 원래 EditableMesh만 m_BindBones를 Transform으로 갖고 있었는데, 그래서 EditableMesh의 Transform 이름을 애니메이션의 Root와 같이 넣어줬다.
        /// 그런데 별도로 애니메이션을 사용할 때는 EditableMesh와 BindBone의 Root인 Transform이 다를 수 있기 때문에
        /// 때문에 캐쉬에서 별도로 저장
        /// <param name="allBonesTransform">스킨드 메쉬가 사용하고 있는 모든 본 Transform</param>
        /// <param name="allBonesPoseTRS">스킨드 메쉬가 본 바인딩을 할 때 사용하는 pose</param>
        public void UpdateBoneIndices(Transform modelerTransform, Transform animationRoot, Transform skinnedMeshRootBone, Transform[] allBonesTransform, UMXTRS[] allBonesPoseTRS)
        {
            // Does nothing when the vertex pool has no bone weight buffer, so the previous binding
            // stays in place.
            var vertexPool = edMesh.VertexPool;
            if (!vertexPool.IsBoneWeightsBufferEnabled)
            {
                return;
            }

            // Marks each original bone index used by a live vertex with positive weight. Parallel
            // ranges may write true to the same slot, which gives the same result in any order.
            var AllBones = new bool[allBonesTransform.Length];
            var boneWeights = vertexPool.BoneWeights;
            if (boneWeights != null && allBonesTransform != null && boneWeights.Length != 0 && allBonesTransform.Length != 0)
            {
                UMXParallel.ForEach(Partitioner.Create(0, boneWeights.Length),
                    (range, loopCacheState) =>
                    {
                        for (int vertexID = range.Item1; vertexID < range.Item2; vertexID++)
                        {
                            if (vertexPool.IsAlive(vertexID))
                            {
                                if (boneWeights[vertexID].weight0 > 0f && boneWeights[vertexID].boneIndex0 != -1)
                                {
                                    AllBones[boneWeights[vertexID].boneIndex0] = true;
                                }
                                if (boneWeights[vertexID].weight1 > 0f && boneWeights[vertexID].boneIndex1 != -1)
                                {
                                    AllBones[boneWeights[vertexID].boneIndex1] = true;
                                }
                                if (boneWeights[vertexID].weight2 > 0f && boneWeights[vertexID].boneIndex2 != -1)
                                {
                                    AllBones[boneWeights[vertexID].boneIndex2] = true;
                                }
                                if (boneWeights[vertexID].weight3 > 0f && boneWeights[vertexID].boneIndex3 != -1)
                                {
                                    AllBones[boneWeights[vertexID].boneIndex3] = true;
                                }
                            }
                        }
                    });
            }

            // Compacts the marked bones in index order. Example: when bones 1 and 3 are used, the
            // map becomes 1 to 0 and 3 to 1, and bindBones holds the transforms of bones 1 and 3.
            // Their poses come from the matching TRS values.
            bindBoneIndices.Clear();
            var boneTransformList = new List<Transform>();
            var boneTransformPoseList = new List<Matrix4x4>();
            for (int i = 0, newBoneIndex = 0; i < AllBones.Length; ++i)
            {
                if (AllBones[i] == true)
                {
                    bindBoneIndices.Add(i, newBoneIndex);
                    boneTransformList.Add(allBonesTransform[i]);
                    boneTransformPoseList.Add(allBonesPoseTRS[i].GetLocalToWorldMatrix());
                    ++newBoneIndex;
                }
            }

            // When no bone is used, original index 0 maps to the skinned mesh root bone, with its
            // current localToWorldMatrix as pose, so bindBones is never empty.
            if (boneTransformPoseList.Count == 0)
            {
                bindBoneIndices.Add(0, 0);
                boneTransformList.Add(skinnedMeshRootBone);
                boneTransformPoseList.Add(skinnedMeshRootBone.localToWorldMatrix);
            }

            this.modelerTransform = modelerTransform;
            this.animationRoot = animationRoot;
            this.skinnedMeshRendererRoot = skinnedMeshRootBone;
            this.bindBones = boneTransformList.ToArray();
            this.bindBonesPose = boneTransformPoseList.ToArray();
        }

        /// <summary>
        /// Finds the nearest face hit by the ray through the face BVH; success means the hit
        /// distance is below MaxDistance. cameraBasedSelect is not read here.
        /// </summary>
        public bool PickFaceID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int faceID)
        {
            float maxDistance = MaxDistance;
            faceID = -1;
            return RaycastRecur(sceneCamera, tm, faceNodeManager, faceNodeManager.root, ray, maxDistance, backfaceSelect, ref faceID) < MaxDistance;
        }

        /// <summary>
        /// Collects every face the ray hits at a positive distance, in tree order rather than by
        /// distance.
        /// </summary>
        public void CollectHitFaceIDs(Camera sceneCamera, Transform tm, Ray ray, bool backfaceSelect, out List<int> hitElements)
        {
            float maxDistance = MaxDistance;
            hitElements = new List<int>();
            RaycastRecurAll(sceneCamera, tm, faceNodeManager, faceNodeManager.root, ray, maxDistance, backfaceSelect, ref hitElements);
        }

        /// <summary>
        /// Picks an edge in up to three stages. Without camera-based selection, it first tests the
        /// edges of every face the ray hits against the cursor in screen space. It then tests the
        /// edges of the nearest hit face, and finally casts the ray against the edge BVH. In the
        /// screen stages, an edge qualifies only strictly between 0 and 10 pixels from the cursor,
        /// and the closest qualifying edge wins.
        /// </summary>
        public bool PickEdgeID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int edgeID)
        {
            edgeID = -1;
            // The ray origin is treated as local to tm: it is moved to world space before
            // projecting, and z is zeroed so that only screen x and y count.
            Vector3 rayScreenPosition = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(ray.origin));
            rayScreenPosition.z = 0f;
            point = rayScreenPosition;

            if (!cameraBasedSelect)
            {
                CollectHitFaceIDs(sceneCamera, tm, ray, backfaceSelect, out var hitFaceIDs);
                if (hitFaceIDs.Count > 0)
                {
                    float minDistance = MaxDistance;
                    foreach (int hitFaceID in hitFaceIDs)
                    {
                        foreach (int hitEdgeID in new FaceEdgeIter(edMesh, hitFaceID, false))
                        {
                            float distance = CalculateScreenPointToEdgeDistance(sceneCamera, tm, hitEdgeID, rayScreenPosition);
                            // A distance of 0 means the closest point is not inside the edge, so
                            // it is rejected along with anything 10 pixels or more away.
                            if (0f < distance && distance < 10f && distance < minDistance)
                            {
                                minDistance = distance;
                                edgeID = hitEdgeID;
                            }
                        }
                    }
                    if (edgeID != -1)
                    {
                        return true;
                    }
                }
            }

            // Runs when no edge was found above, which includes every call with cameraBasedSelect
            // set.
            if (PickFaceID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out int pickedFaceID))
            {
                float minDistance = MaxDistance;
                foreach (int faceEdgeID in new FaceEdgeIter(edMesh, pickedFaceID, false))
                {
                    float distance = CalculateScreenPointToEdgeDistance(sceneCamera, tm, faceEdgeID, rayScreenPosition);
                    if (0f < distance && distance < 10f && distance < minDistance)
                    {
                        minDistance = distance;
                        edgeID = faceEdgeID;
                    }
                }
                if (edgeID != -1)
                {
                    return true;
                }
            }

            // Last stage: the ray test against the edge BVH, judged by distance along the ray
            // instead of screen pixels.
            return RaycastRecur(sceneCamera, tm, edgeNodeManager, edgeNodeManager.root, ray, MaxDistance, backfaceSelect, ref edgeID) < MaxDistance;
        }

        /// <summary>
        /// Projects both edge ends to screen and returns the 2D distance from the cursor to the
        /// nearest point strictly inside the segment, or 0 when that point would be an end or lie
        /// beyond one. Example: edge (0,0) to (10,0) with cursor (5,3) gives t = 0.5 and distance
        /// 3; cursor (12,1) gives t = 1.2 and returns 0. An edge that projects to a single point
        /// fails the t test and also returns 0.
        /// </summary>
        private float CalculateScreenPointToEdgeDistance(Camera sceneCamera, Transform tm, int edgeID, Vector3 rayScreenPosition)
        {
            var edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            Vector3 startPoint = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edgeHelper.V0Pos));
            Vector3 endPoint = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edgeHelper.V1Pos));
            startPoint.z = 0f;
            endPoint.z = 0f;

            Vector3 edgeDir = endPoint - startPoint;
            Vector3 toPoint = rayScreenPosition - startPoint;
            float projection = Vector2.Dot((Vector2)edgeDir, (Vector2)toPoint);
            float t = projection / edgeDir.sqrMagnitude;
            if (t > 0f && t < 1f)
            {
                Vector3 closestPoint = startPoint + t * edgeDir;
                return Vector2.Distance((Vector2)rayScreenPosition, (Vector2)closestPoint);
            }
            return 0f;
        }

        /// <summary>
        /// Same three stages as PickEdgeID, measuring each vertex of the hit faces by its screen
        /// distance to the cursor.
        /// </summary>
        public bool PickVertexID(Camera sceneCamera, Transform tm, Ray ray, bool cameraBasedSelect, bool backfaceSelect, out int vertexID)
        {
            vertexID = -1;
            Vector3 rayScreenPosition = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(ray.origin));
            rayScreenPosition.z = 0f;
            point = rayScreenPosition;

            if (!cameraBasedSelect)
            {
                CollectHitFaceIDs(sceneCamera, tm, ray, backfaceSelect, out var hitFaceIDs);
                if (hitFaceIDs.Count > 0)
                {
                    float minDistance = MaxDistance;
                    foreach (int hitFaceID in hitFaceIDs)
                    {
                        foreach (int hitVertexID in new FaceVertexIter(edMesh, hitFaceID, false))
                        {
                            float distance = CalculateScreenPointToPointDistance(sceneCamera, tm, hitVertexID, rayScreenPosition);
                            // Only vertices strictly between 0 and 10 pixels from the cursor
                            // qualify, and the closest of them wins.
                            if (0f < distance && distance < 10f && distance < minDistance)
                            {
                                minDistance = distance;
                                vertexID = hitVertexID;
                            }
                        }
                    }
                    if (vertexID != -1)
                    {
                        return true;
                    }
                }
            }

            if (PickFaceID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out int pickedFaceID))
            {
                float minDistance = MaxDistance;
                foreach (int faceVertexID in new FaceVertexIter(edMesh, pickedFaceID, false))
                {
                    float distance = CalculateScreenPointToPointDistance(sceneCamera, tm, faceVertexID, rayScreenPosition);
                    if (0f < distance && distance < 10f && distance < minDistance)
                    {
                        minDistance = distance;
                        vertexID = faceVertexID;
                    }
                }
                if (vertexID != -1)
                {
                    return true;
                }
            }

            return RaycastRecur(sceneCamera, tm, vertexNodeManager, vertexNodeManager.root, ray, MaxDistance, backfaceSelect, ref vertexID) < MaxDistance;
        }

        /// <summary>
        /// Screen distance in x and y between the projected vertex and the cursor.
        /// </summary>
        private float CalculateScreenPointToPointDistance(Camera sceneCamera, Transform tm, int vertexID, Vector3 rayScreenPosition)
        {
            Vector3 screenPoint = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edMesh.VertexPool.GetPos(vertexID)));
            return Vector2.Distance((Vector2)rayScreenPosition, (Vector2)screenPoint);
        }

        /// <summary>
        /// Returns the nearest hit distance in the subtree, or maxDistance unchanged when nothing
        /// closer is hit, and writes the element of that hit to hitElementID. Subtrees are skipped
        /// only when their box misses the ray. The left child's result becomes the right child's
        /// bound, so later hits must be closer to count. Example: starting at 10000, leaf hits at 7
        /// and then 3 leave 3 and the second element.
        /// </summary>
        private float RaycastRecur(Camera sceneCamera, Transform tm, BVHNodeManager nodeManager, int node, Ray ray, float maxDistance, bool backfaceSelect, ref int hitElementID)
        {
            if (nodeManager == null)
            {
                return maxDistance;
            }
            if (nodeManager.bvs == null || nodeManager.bvs.Count == 0)
            {
                return maxDistance;
            }
            // bvs is indexed by node; an empty tree or a missed box ends the branch.
            if (!nodeManager.bvs[node].bounds.IntersectRay(ray))
            {
                return maxDistance;
            }

            if (nodeManager.bvs[node].isleaf)
            {
                for (int i = 0; i < nodeManager.bvs[node].count; ++i)
                {
                    // A leaf's entries are a run of childIDs starting at offset, and each entry
                    // maps to a mesh element ID through elementIDs.
                    int childID = nodeManager.childIDs[nodeManager.bvs[node].offset + i];
                    int elementID = nodeManager.elementIDs[childID];
                    float distance = Intersect(sceneCamera, tm, nodeManager, ray, maxDistance, backfaceSelect, elementID);
                    // Intersect returns 0 for a miss or a farther hit, so this branch runs only
                    // for a hit that is not farther.
                    if (distance > 0f)
                    {
                        maxDistance = distance;
                        hitElementID = elementID;
                    }
                }
                return maxDistance;
            }

            maxDistance = RaycastRecur(sceneCamera, tm, nodeManager, nodeManager.bvs[node].left, ray, maxDistance, backfaceSelect, ref hitElementID);
            maxDistance = RaycastRecur(sceneCamera, tm, nodeManager, nodeManager.bvs[node].right, ray, maxDistance, backfaceSelect, ref hitElementID);
            return maxDistance;
        }

        /// <summary>
        /// Like RaycastRecur, but adds every hit with a positive distance to hitElements; the
        /// distance bound is not applied.
        /// </summary>
        private void RaycastRecurAll(Camera sceneCamera, Transform tm, BVHNodeManager nodeManager, int node, Ray ray, float maxDistance, bool backfaceSelect, ref List<int> hitElements)
        {
            if (nodeManager == null)
            {
                return;
            }
            if (nodeManager.bvs == null || nodeManager.bvs.Count == 0)
            {
                return;
            }
            if (!nodeManager.bvs[node].bounds.IntersectRay(ray))
            {
                return;
            }

            if (nodeManager.bvs[node].isleaf)
            {
                for (int i = 0; i < nodeManager.bvs[node].count; ++i)
                {
                    int childID = nodeManager.childIDs[nodeManager.bvs[node].offset + i];
                    int elementID = nodeManager.elementIDs[childID];
                    if (nodeManager.RayHit(sceneCamera, tm, elementID, ray, backfaceSelect, out float distance) && distance > 0f)
                    {
                        hitElements.Add(elementID);
                    }
                }
                return;
            }

            RaycastRecurAll(sceneCamera, tm, nodeManager, nodeManager.bvs[node].left, ray, maxDistance, backfaceSelect, ref hitElements);
            RaycastRecurAll(sceneCamera, tm, nodeManager, nodeManager.bvs[node].right, ray, maxDistance, backfaceSelect, ref hitElements);
        }

        /// <summary>
        /// Returns the hit distance when it is not beyond maxDistance and 0 otherwise, so 0 means
        /// no usable hit.
        /// </summary>
        private float Intersect(Camera sceneCamera, Transform tm, BVHNodeManager nodeManager, Ray ray, float maxDistance, bool backfaceSelect, int elementID)
        {
            if (nodeManager.RayHit(sceneCamera, tm, elementID, ray, backfaceSelect, out float distance))
            {
                return distance > maxDistance ? 0f : distance;
            }
            return 0f;
        }

        /// <summary>
        /// Rebuilds all three BVH trees when the mesh build version reports a change since the last
        /// build, and only when CPU mouse actions are enabled. The version is read from the
        /// argument, while the trees are built from the cache's own mesh.
        /// </summary>
        public void BuildBVH(EdMesh edMesh)
        {
            if (!EditableMeshSettings.UseCpuForMouseActions) return;
            EdBuildHint buildHint = EdBuildHint.None;
            if (edMesh.BuildVersion.BuildCheck(edBuildVersion, ref buildHint))
            {
                this.edBuildVersion = edMesh.BuildVersion;
                this.vertexNodeManager.Build(this.edMesh);
                this.edgeNodeManager.Build(this.edMesh);
                this.faceNodeManager.Build(this.edMesh);
            }
        }

        /// <summary>
        /// Accumulates the tree kinds to update; Refitting consumes these flags.
        /// </summary>
        public void SetDirty(BvhBuildHint hint)
        {
            this.bvhBuildHint |= hint;
        }

        /// <summary>
        /// 갱신된 Face Node Manager의 NodeManager의 refit을 실시합니다.
        /// </summary>
        /// <param name="faceIDs">갱신하고자 하는 face의 ID 리스트</param>
        public void ModifyFaceBVH(List<int> faceIDs)
        {
            // Grows each listed face's leaf bound to the face's current box, then queues a face
            // refit.
            if (!EditableMeshSettings.UseCpuForMouseActions) return;
            foreach (var id in faceIDs)
            {
                var faceHelper = new EdFaceHelper(edMesh, id);
                var bound = new UnityEngine.Bounds(faceHelper.BoundBox.GetCenter(), faceHelper.BoundBox.GetSize());
                faceNodeManager.ExpandBound(id, bound);
            }
            this.SetDirty(BvhBuildHint.Face);
        }
        
        /// <summary>
        /// Applies the pending BVH work and clears the flags. The Vertex flag rebuilds both the
        /// vertex and the edge trees, and the Face flag refits the face tree.
        /// </summary>
        public void Refitting()
        {
            if (!EditableMeshSettings.UseCpuForMouseActions) return;

            if ((bvhBuildHint & BvhBuildHint.Vertex) == BvhBuildHint.Vertex)
            {
                vertexNodeManager.Build(edMesh);
            }
            
            if ((bvhBuildHint & BvhBuildHint.Vertex) == BvhBuildHint.Vertex)
            {
                edgeNodeManager.Build(edMesh);
            }
            
            if ((bvhBuildHint & BvhBuildHint.Face) == BvhBuildHint.Face)
            {
                faceNodeManager.Refiting();
            }

            bvhBuildHint = BvhBuildHint.None;
        }

        /// <summary>
        /// Face Node Manager에 지정된 face bvh 노드를 추가합니다
        /// </summary>
        /// <param name="faceID">추가되는 face ID</param>
        public void AddFaceBVH(int faceID)
        {
            // Starts with a zero-size box at the first vertex, encapsulates every vertex of the
            // face, inserts the box as a new face leaf and queues a refit.
            if (!EditableMeshSettings.UseCpuForMouseActions) return;
            var firstVertexID = new FaceVertexIter(edMesh, faceID).First();
            var centerPoint = edMesh.VertexPool.GetPos(firstVertexID);
            var bound = new UnityEngine.Bounds(centerPoint, Vector3.zero);
            using (var iter = new FaceVertexIter(edMesh, faceID).GetEnumerator())
            {
                while (iter.MoveNext())
                {
                    var vertexID = iter.Current;
                    var vertexPos = edMesh.VertexPool.GetPos(vertexID);
                    bound.Encapsulate(vertexPos);
                }
            }
            faceNodeManager.AddBound(faceID, bound);
            this.SetDirty(BvhBuildHint.Face);
        }
        /// <summary>
        /// Node manager에 지정된 face bvh 노드를 죽입니다.
        /// </summary>
        /// <param name="faceID">해제하고자 하는 faceID</param>
        public void KillFaceBVH(int faceID)
        {
            // Removes the face's bounds from the face tree and queues a refit.
            if (!EditableMeshSettings.UseCpuForMouseActions) return;
            faceNodeManager.KillBounds(faceID);
            this.SetDirty(BvhBuildHint.Face);
        }

        /// <summary>
        /// Recomputes cached data in a fixed order for the parts of the mesh that changed. The hint
        /// starts as the caller's flags, gains whatever the version check reports, and becomes All
        /// when any hint array is still null. Indices resizes everything and recomputes sharp
        /// edges, which the Positions step needs for normals. Positions computes planes before
        /// normals, because the normal pass only reads planes.
        /// </summary>
        public void UpdateCache(EdBuildHint hint = EdBuildHint.None)
        {
            buildVersion.BuildCheck(edMesh.BuildVersion, ref hint);
            if (VertexUpdateHint == null || LoopUpdateHint == null || EdgeUpdateHint == null || FaceUpdateHint == null)
            {
                hint.MarkHint(EdBuildHint.All);
            }

            if (hint.CheckHint(EdBuildHint.Indices))
            {
                SyncVertexCachePool();
                SyncEdgeCachePool();
                SyncLoopCachePool();
                SyncFaceCachePool();
                SyncUVCachePool();

                // Sharp edges come from face smoothing masks and must exist before normals are
                // split at them.
                UpdateEdgeCache();
            }

            if (hint.CheckHint(EdBuildHint.Positions))
            {
                SyncLoopCachePool();
                // Planes come first, because UpdatePositionNormalCache reads them with skipUpdate
                // set.
                UpdateAllPlanes();
                UpdatePositionNormalCache();
            }

            if (hint.CheckHint(EdBuildHint.Colors))
            {
                SyncLoopCachePool();
                UpdateColorsCache();
            }

            // Weights are refreshed only for rigged meshes.
            if (hint.CheckHint(EdBuildHint.Weight) && edMesh.IsRiggingMeshEnabled())
            {
                SyncLoopCachePool();
                UpdateBoneWeightsCache();
            }
            else
            {
                // Clearing the flag keeps Weight out of the hint passed to UpdateVersionPartial.
                hint.ResetHint(EdBuildHint.Weight);
            }

            if (hint.CheckHint(EdBuildHint.UVs))
            {
                SyncUVCachePool();
                SyncLoopCachePool();
                UpdateUVsCache();
            }

            // Records the mesh version for the parts named in the final hint.
            buildVersion.UpdateVersionPartial(edMesh.BuildVersion, hint);
        }

        /// <summary>
        /// Marks every loop around each listed vertex with the given loop flags.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkHintVerticesLoops(List<int> vertexIDs, EdLoopHint loopHint)
        {
            SyncLoopCachePool();
            foreach (int vertexID in vertexIDs)
            {
                foreach (int loopID in new VertexLoopIter(edMesh, vertexID))
                {
                    LoopUpdateHint[loopID].MarkHint(loopHint);
                }
            }
        }

        /// <summary>
        /// Syncs first so that a face ID beyond the current array is allocated before its flags are
        /// set; by default, every face flag is marked.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void MarkHintFace(int id, EdFaceHint invalidFlags = EdFaceHint.All)
        {
            SyncFaceCachePool();
            EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[id], invalidFlags);
        }

        public void MarkHintFaces(HashSet<int> faceIDs, EdFaceHint faceHint)
        {
            SyncFaceCachePool();
            foreach (int faceID in faceIDs)
            {
                MarkHintFace(faceID, faceHint);
            }
        }

        /// <summary>
        /// Marks every face flag for the ID of each header.
        /// </summary>
        public void MarkHintFaces(List<EdElemHeader> faceIDs)
        {
            SyncFaceCachePool();
            for (int i = 0; i < faceIDs.Count; ++i)
            {
                MarkHintFace(faceIDs[i].id, EdFaceHint.All);
            }
        }

        /// <summary>
        /// Marks every loop flag, plus vertex positions, for each header's ID; MarkHintLoop syncs
        /// the loop and vertex arrays itself.
        /// </summary>
        public void MarkHintLoops(List<EdElemHeader> loopIDs)
        {
            SyncFaceCachePool();
            for (int i = 0; i < loopIDs.Count; ++i)
            {
                MarkHintLoop(loopIDs[i].id, EdLoopHint.All);
            }
        }

        /// <summary>
        /// Marks each loop and sets Positions on its vertex. When the flags include UVs, the owning
        /// face's UV box is marked too, so GetUVBoundBox recomputes it.
        /// </summary>
        public void MarkHintLoops(int[] loopIDs, EdLoopHint markHint = EdLoopHint.All)
        {
            SyncVertexCachePool();
            SyncLoopCachePool();
            var loopPool = edMesh.LoopPool;
            for (int i = 0; i < loopIDs.Length; ++i)
            {
                LoopUpdateHint[loopIDs[i]].MarkHint(markHint);
                VertexUpdateHint[loopPool.GetVertexID(loopIDs[i])].MarkHint(EdVertexHint.Positions);
            }

            if (markHint.CheckHint(EdLoopHint.UVs))
            {
                SyncFaceCachePool();
                for (int i = 0; i < loopIDs.Length; ++i)
                {
                    EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[loopPool.GetFaceID(loopIDs[i])], EdFaceHint.UVBoundBox);
                }
            }
        }

        /// <summary>
        /// List form of the array overload, following the same marking rules.
        /// </summary>
        public void MarkHintLoops(List<int> loopIDs, EdLoopHint markHint = EdLoopHint.All)
        {
            SyncVertexCachePool();
            SyncLoopCachePool();
            var loopPool = edMesh.LoopPool;
            for (int i = 0; i < loopIDs.Count; ++i)
            {
                LoopUpdateHint[loopIDs[i]].MarkHint(markHint);
                VertexUpdateHint[loopPool.GetVertexID(loopIDs[i])].MarkHint(EdVertexHint.Positions);
            }

            if (markHint.CheckHint(EdLoopHint.UVs))
            {
                SyncFaceCachePool();
                for (int i = 0; i < loopIDs.Count; ++i)
                {
                    EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[loopPool.GetFaceID(loopIDs[i])], EdFaceHint.UVBoundBox);
                }
            }
        }

        /// <summary>
        /// Set form of the same marking rules.
        /// </summary>
        public void MarkHintLoops(HashSet<int> loopIDs, EdLoopHint markHint = EdLoopHint.All)
        {
            SyncVertexCachePool();
            SyncLoopCachePool();
            var loopPool = edMesh.LoopPool;
            foreach (int loopID in loopIDs)
            {
                LoopUpdateHint[loopID].MarkHint(markHint);
                VertexUpdateHint[loopPool.GetVertexID(loopID)].MarkHint(EdVertexHint.Positions);
            }

            if (markHint.CheckHint(EdLoopHint.UVs))
            {
                SyncFaceCachePool();
                foreach (int loopID in loopIDs)
                {
                    EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[loopPool.GetFaceID(loopID)], EdFaceHint.UVBoundBox);
                }
            }
        }

        /// <summary>
        /// Single-loop form: marks the loop and its vertex positions, and also the face UV box when
        /// the flags include UVs.
        /// </summary>
        public void MarkHintLoop(int loopID, EdLoopHint markHint)
        {
            SyncVertexCachePool();
            SyncLoopCachePool();
            LoopUpdateHint[loopID].MarkHint(markHint);
            MarkHintVertex(edMesh.LoopPool.GetVertexID(loopID), EdVertexHint.Positions);

            if (markHint.CheckHint(EdLoopHint.UVs))
            {
                SyncFaceCachePool();
                EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[edMesh.LoopPool.GetFaceID(loopID)], EdFaceHint.UVBoundBox);
            }
        }

        /// <summary>
        /// Syncs first so the vertex ID falls inside the hint array.
        /// </summary>
        public void MarkHintVertex(int vertexID, EdVertexHint markHint)
        {
            SyncVertexCachePool();
            VertexUpdateHint[vertexID].MarkHint(markHint);
        }

        /// <summary>
        /// Translates mesh-level build flags into per-element flags. All or Indices marks every
        /// element flag; otherwise each build flag adds its own element flags. Example: Positions
        /// with Colors gives vertex Positions, loop Positions and Colors, edge Positions and face
        /// Plane.
        /// </summary>
        public static void BuiltHintToElementHint(EdBuildHint edBuildHint, out EdVertexHint vertexHint, out EdLoopHint loopHint, out EdEdgeHint edgeHint, out EdFaceHint faceHint)
        {
            vertexHint = EdVertexHint.None;
            loopHint = EdLoopHint.None;
            edgeHint = EdEdgeHint.None;
            faceHint = EdFaceHint.None;

            if (edBuildHint.CheckHint(EdBuildHint.All) || edBuildHint.CheckHint(EdBuildHint.Indices))
            {
                vertexHint = EdVertexHint.All;
                loopHint = EdLoopHint.All;
                edgeHint = EdEdgeHint.All;
                faceHint = EdFaceHint.All;
                return;
            }

            if (edBuildHint.CheckHint(EdBuildHint.Colors))
            {
                loopHint |= EdLoopHint.Colors;
            }

            if (edBuildHint.CheckHint(EdBuildHint.Weight))
            {
                vertexHint |= EdVertexHint.BoneWeight;
                loopHint |= EdLoopHint.BoneWeight;
            }

            if (edBuildHint.CheckHint(EdBuildHint.Positions))
            {
                vertexHint |= EdVertexHint.Positions;
                loopHint |= EdLoopHint.Positions;
                edgeHint |= EdEdgeHint.Positions;
                faceHint |= EdFaceHint.Plane;
            }

            // UV changes also mark edge Indices, the flag that triggers sharp-edge recomputation,
            // and face planes.
            if (edBuildHint.CheckHint(EdBuildHint.UVs))
            {
                loopHint |= EdLoopHint.UVs;
                edgeHint |= EdEdgeHint.Indices;
                faceHint |= EdFaceHint.Plane;
            }
        }

        /// <summary>
        /// ORs the flags into every face slot, including slots of dead faces.
        /// </summary>
        public void MarkAllFaceHints(EdFaceHint faceHint)
        {
            SyncFaceCachePool();
            for (int i = 0; i < FaceUpdateHint.Length; ++i)
            {
                EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[i], faceHint);
            }
        }

        /// <summary>
        /// Syncs every array, converts the build flags, and ORs the result into every slot of each
        /// element kind.
        /// </summary>
        public void MarkAllHints(EdBuildHint edBuildHint)
        {
            SyncAllCachePool();
            BuiltHintToElementHint(edBuildHint, out var vertexHint, out var loopHint, out var edgeHint, out var faceHint);

            for (int i = 0; i < VertexUpdateHint.Length; ++i)
            {
                VertexUpdateHint[i].MarkHint(vertexHint);
            }
            for (int i = 0; i < LoopUpdateHint.Length; ++i)
            {
                LoopUpdateHint[i].MarkHint(loopHint);
            }
            for (int i = 0; i < EdgeUpdateHint.Length; ++i)
            {
                EdgeUpdateHint[i].MarkHint(edgeHint);
            }
            for (int i = 0; i < FaceUpdateHint.Length; ++i)
            {
                EdFaceHintExtensions.MarkHint(ref FaceUpdateHint[i], faceHint);
            }
        }

        /// <summary>
        /// Sets every flag bit of the low byte on every slot, marking the whole cache dirty.
        /// </summary>
        public void MarkAllHintsAll()
        {
            SyncAllCachePool();
            UMXArray.Array.Fill(VertexUpdateHint, (EdVertexHint)0xFF);
            UMXArray.Array.Fill(LoopUpdateHint, (EdLoopHint)0xFF);
            UMXArray.Array.Fill(EdgeUpdateHint, (EdEdgeHint)0xFF);
            UMXArray.Array.Fill(FaceUpdateHint, (EdFaceHint)0xFF);
        }

        /// <summary>
        /// Marks all loops of the face and of its holes through the mesh's MeshCache, then
        /// recomputes this face's plane if its Plane flag is set. The vertex and edge hint
        /// parameters are not read.
        /// </summary>
        public void MarkUpdateByFace(int faceID, EdVertexHint markVertexHint = EdVertexHint.All, EdLoopHint markLoopHint = EdLoopHint.All, EdEdgeHint edEdgeHint = EdEdgeHint.All)
        {
            foreach (int loopID in new FaceLoopIter(edMesh, faceID, false))
            {
                edMesh.MeshCache.MarkHintLoop(loopID, markLoopHint);
            }

            foreach (int holeID in new FaceHoleInFaceIter(edMesh, faceID))
            {
                foreach (int holeLoopID in new FaceHoleLoopIter(edMesh, holeID))
                {
                    edMesh.MeshCache.MarkHintLoop(holeLoopID, markLoopHint);
                }
            }

            UpdatePlane(faceID);
        }

        /// <summary>
        /// Triangulates the face when needed, then counts 1 for a triangle, 2 for a quad, the n-gon
        /// list length divided by three otherwise, or 0 when no list exists.
        /// </summary>
        public int GetTriangleCount(EdMesh edMesh, int id)
        {
            UpdateFaceTriangle(id);
            if (vertexNums[id] == 3)
            {
                return 1;
            }
            if (vertexNums[id] == 4)
            {
                return 2;
            }
            if (nGonTriangleIndices[id] != null && nGonTriangleIndices[id].indices != null)
            {
                return nGonTriangleIndices[id].indices.Length / 3;
            }
            return 0;
        }

        /// <summary>
        /// Marks every face flag on every face slot; each MarkHintFace call syncs the face arrays
        /// first.
        /// </summary>
        public void InvalidateAllFaceCache()
        {
            for (int i = 0; i < FaceUpdateHint.Length; ++i)
            {
                MarkHintFace(i, EdFaceHint.All);
            }
        }

        /// <summary>
        /// Marks every face flag on every face slot, as InvalidateAllFaceCache does.
        /// </summary>
        public void InvalidateAllCache()
        {
            for (int i = 0; i < FaceUpdateHint.Length; ++i)
            {
                MarkHintFace(i, EdFaceHint.All);
            }
        }

        /// <summary>
        /// Updates the loose-edge list, and SharpEdge for edges whose Indices flag is set. Each
        /// thread works on its own range of edge IDs with thread-local lists, so no two threads
        /// write the same SharpEdge slot, and the lists are merged under a lock. An edge is sharp
        /// when the edge flag pool marks it Sharp, when fewer than two faces meet at it, or when
        /// its faces' smoothing masks share no bit.
        /// </summary>
        private void UpdateEdgeCache()
        {
            var loopPool = edMesh.LoopPool;
            var edgePool = edMesh.EdgePool;
            var facePool = edMesh.FacePool;
            var edges = edgePool.Edges;

            if (edges.Length == 0)
            {
                return;
            }

            var edgeIterRange = Partitioner.Create(0, edges.Length);
            // edgeOnly is changed under the lock, while prevEdgeOnly stays a read-only copy of the
            // previous list for all threads.
            var edgeOnly = new HashSet<int>(OnlyEdges);
            var prevEdgeOnly = new HashSet<int>(OnlyEdges);
            bool isOnlyEdge = OnlyEdges.Count > 0;
            object edgeLock = new object();
            var edgeSeamPool = edMesh.GetExtraPool<EdEdgeFlagPool>(false);

            using (new CollectionCacheScope())
            {
                UMXParallel.ForEach(edgeIterRange,
                    (range, loopState) =>
                    {
                        // 병렬 처리 시 락 제거를 위한 thread-local storage
                        var tlOnlyEdges = CollectionCacheManager.GetElemIDTypeList();
                        var tlIntersectEdges = CollectionCacheManager.GetElemIDTypeList();

                        // 자신이 할당받은 범위(range) 내의 개체만 병렬 처리
                        for (int edgeID = range.Item1; edgeID < range.Item2; ++edgeID)
                        {
                            if (edgePool.IsAlive(edgeID))
                            {
                                int loopID = edgePool.GetLoopID(edgeID);
                                if (loopID == -1)
                                {
                                    // A live edge with no loop is loose.
                                    tlOnlyEdges.Add(edgeID);
                                }
                                else if (isOnlyEdge)
                                {
                                    // An edge that was loose before but now has a loop is removed
                                    // from the list when the lists are merged.
                                    if (prevEdgeOnly.Contains(edgeID))
                                    {
                                        tlIntersectEdges.Add(edgeID);
                                    }
                                }

                                if (EdgeUpdateHint[edgeID].ResetHint(EdEdgeHint.Indices))
                                {
                                    // Sharp is the default. It also covers an edge marked Sharp in
                                    // the flag pool, for which the computation below is skipped.
                                    bool isSharp = true; // border
                                    {
                                        // 보조데이터는 기본값 false에 대해서만 기록
                                        if (edgeSeamPool == null || !edgeSeamPool.TryExtraID(edgeID, out int extraEdgeID) || !edgeSeamPool.CheckFlag(extraEdgeID, EdgeFlag.Sharp))
                                        {
                                            // -1 has every bit set, so the AND starts neutral.
                                            int edgeSmoothingMask = -1;
                                            int loopsLength = 0;
                                            // Walks the radial cycle of loops around the edge,
                                            // ANDing the smoothing mask of each loop's face.
                                            // Example: masks 0b0110 and 0b0011 give 0b0010 over
                                            // two faces, so the edge is smooth; masks 0b01 and
                                            // 0b10 give 0, so it is sharp. The walk stops on
                                            // returning to the edge's first loop, or after 1000
                                            // steps.
                                            for (int i = 0; i < 1000; ++i)
                                            {
                                                if (loopID == -1)
                                                {
                                                    isSharp = true;
                                                    break;
                                                }
                                                edgeSmoothingMask &= facePool.GetSmoothingMask(loopPool.GetFaceID(loopID));
                                                ++loopsLength;
                                                loopID = loopPool.GetRadialNextID(loopID);

                                                if (loopID == edgePool.GetLoopID(edgeID))
                                                {
                                                    break;
                                                }
                                            }

                                            // A border edge has only one face, so it stays sharp
                                            // even when its mask is nonzero.
                                            if (loopsLength > 1 && edgeSmoothingMask != 0)
                                            {
                                                isSharp = false;
                                            }
                                        }
                                        SharpEdge[edgeID] = isSharp;
                                    }
                                }
                            }
                        }

                        // 사용이 끝난 뒤 락을 걸어 병합
                        lock (edgeLock)
                        {
                            // Adds first, then removes. An ID belongs to only one thread's range,
                            // so the order of merges across threads does not change the result.
                            edgeOnly.UnionWith(tlOnlyEdges);
                            edgeOnly.ExceptWith(tlIntersectEdges);
                        }
                    });
            }

            // 작업이 안정되었을 때 메인 코드를 호출
            OnlyEdges.Clear();
            // Sorted so the list order does not depend on thread timing.
            OnlyEdges.AddRange(edgeOnly);
            OnlyEdges.Sort();
        }

        /// <summary>
        /// Refreshes loop positions and normals for dirty vertices and rebuilds the mesh bounds and
        /// the loose-vertex list. Before any vertex flag is cleared, it first flags the loops with
        /// custom normals and the auto-hotspot faces whose vertices moved, for ExtraBuild. Then
        /// each dirty vertex averages face plane normals over its loops, in groups split at sharp
        /// edges. Last, each dirty loop copies its vertex position.
        /// </summary>
        public void UpdatePositionNormalCache()
        {
            var vertexPool = edMesh.VertexPool;
            var loopPool = edMesh.LoopPool;
            var facePool = edMesh.FacePool;
            var edgePool = edMesh.EdgePool;
            var vertices = vertexPool.Vertices;

            var extraPool = edMesh.GetExtraPool<EdCustomNormalPool>(false);
            using (new CollectionCacheScope())
            {
                if (vertices.Length > 0)
                {
                    var customNormalPool = edMesh.GetExtraPool<EdCustomNormalPool>(false);
                    if (customNormalPool != null)
                    {
                        foreach (var extraID in new ExtraPoolIter<EdCustomNormalPool>(edMesh))
                        {
                            int loopID = customNormalPool.GetLoopID(extraID);
                            if (loopPool.IsAlive(loopID))
                            {
                                int vertexID = loopPool.GetVertexID(loopID);
                                // The Positions flag is read here, before the vertex pass below
                                // clears it.
                                if (VertexUpdateHint[vertexID].CheckHint(EdVertexHint.Positions))
                                {
                                    ExtraNormalUpdate[loopID] = true;
                                }
                            }
                        }
                    }

                    // An auto-hotspot face is flagged when any of its loops, holes included, has a
                    // moved vertex; one such loop is enough.
                    if (edMesh.autoHotspotUVChannel != 0 && edMesh.autoHotspot != null)
                    {

                        foreach (var faceID in new FaceIter(edMesh))
                        foreach (int loopID in new FaceAndHoleLoopIter(edMesh, faceID))
                        {
                            int vertexID = loopPool.GetVertexID(loopID);
                            if (VertexUpdateHint[vertexID].CheckHint(EdVertexHint.Positions))
                            {
                                ExtraHotspotUpdate[faceID] = true;
                                break;
                            }
                        }

                    }
                }
            }

            using (new CollectionCacheScope())
            {
                bounds.Reset();
                var vertexOnly = CollectionCacheManager.GetElemIDTypeHashSet();
                vertexOnly.UnionWith(OnlyVertices);
                // Read-only copy of the previous loose-vertex list, shared by all threads.
                var prevVertexOnly = new HashSet<int>(OnlyVertices);

                bool isOnlyVertex = OnlyVertices.Count > 0;
                object boundsLock = new object();

                // 버텍스의 갯수가 0개가 아니면서 버텍스별로 한개씩 맺고있을 확률이 높기 때문에 최적화
                if (vertices.Length != 0)
                {
                    var vertexIterRange = Partitioner.Create(0, vertices.Length);

                    UMXParallel.ForEach(vertexIterRange,
                        (range, loopState) =>
                        {
                            var tlOnlyVertices = CollectionCacheManager.GetElemIDTypeList();
                            var tlIntersectVertices = CollectionCacheManager.GetElemIDTypeList();

                            var tlOnlyLoops = CollectionCacheManager.GetElemIDTypeList();
                            var tlIntersectLoops = CollectionCacheManager.GetElemIDTypeList();
                            // Each range builds its own box and merges it under the lock, so two
                            // threads never write bounds at once.
                            AABB tlAABB = new AABB();
                            tlAABB.Reset();
                            
                            for (int vertexID = range.Item1; vertexID < range.Item2; ++vertexID)
                            {
                                if (vertexPool.IsAlive(vertexID))
                                {
                                    tlAABB.Add(vertexPool.GetPos(vertexID));

                                    // A live vertex with no edge is loose; its normal step is
                                    // skipped, and its Positions flag stays set.
                                    if (vertexPool.GetEdgeID(vertexID) == -1)
                                    {
                                        tlOnlyVertices.Add(vertexID);
                                    }
                                    else
                                    {
                                        if (isOnlyVertex)
                                        {
                                            if (prevVertexOnly.Contains(vertexID))
                                            {
                                                tlIntersectVertices.Add(vertexID);
                                            }
                                        }
                                        // Normals are recomputed only for vertices whose Positions
                                        // flag was set, and the flag is cleared here.
                                        if (VertexUpdateHint[vertexID].ResetHint(EdVertexHint.Positions))
                                        {
                                            int sharpVertexIndex = -1;
                                            tlOnlyLoops.Clear();
                                            // Loops are gathered per vertex, so threads working on
                                            // different vertices write LoopNormals for different
                                            // sets of loops.
                                            EdMeshIter.VertexLoopCollect(edMesh, vertexID, ref tlOnlyLoops);
                                            sharpVertexIndex = -1;
                                            
                                            // The first loop whose edge is sharp becomes the start
                                            // of the fan walk; -1 means that no sharp edge touches
                                            // the vertex.
                                            for (int i = 0; i < tlOnlyLoops.Count; ++i)
                                            {
                                                if (SharpEdge[loopPool.GetEdgeID(tlOnlyLoops[i])])
                                                {
                                                    sharpVertexIndex = i;
                                                    break;
                                                }
                                            }

                                            // Smooth vertex: all of its loops share the sum of
                                            // their face normals, normalized when more than one
                                            // face contributes. When there are no loops, nothing
                                            // is written.
                                            if (sharpVertexIndex == -1) // not sharp case
                                            {
                                                Vector3 planeNormalSum = Vector3.zero;
                                                foreach (int itrLoopID in tlOnlyLoops)
                                                {
                                                    planeNormalSum += edMesh.MeshCache.GetPlane(loopPool.GetFaceID(itrLoopID), true).Normal;
                                                }
                                                if (tlOnlyLoops.Count > 1)
                                                {
                                                    planeNormalSum.Normalize();
                                                }

                                                foreach (int itrLoopID in tlOnlyLoops)
                                                {
                                                    LoopNormals[itrLoopID] = planeNormalSum;
                                                }
                                            }
                                            else
                                            {
                                                // Sharp vertex: the loops are grouped into runs
                                                // between sharp edges, and each run gets the
                                                // normalized sum of its faces' plane normals.
                                                // tlIntersectLoops holds the current run and
                                                // tlOnlyLoops the loops not yet visited. Example: at
                                                // a corner where every edge is sharp, each run holds
                                                // one loop, so each loop keeps its own face normal.
                                                tlIntersectLoops.Clear();

                                                int loopID = tlOnlyLoops[sharpVertexIndex];
                                                tlIntersectLoops.Add(loopID);

                                                Vector3 planeNormalSum = GetPlane(loopPool.GetFaceID(loopID), true).Normal;
                                                tlOnlyLoops.Remove(loopID);


                                                while (tlOnlyLoops.Count > 0)
                                                {
                                                    int nextLoopID = loopPool.GetLoopNextID(loopID);
                                                    if (nextLoopID == -1)
                                                    {
                                                        Debug.LogError($"Wrong loop connect {loopID} {vertexID}");
                                                        break;
                                                    }

                                                    // The next candidate is the unvisited loop that
                                                    // contains the edge of the loop after the current
                                                    // one.
                                                    EdEdgeHelper edEdgeHelper = new EdEdgeHelper(edMesh, loopPool.GetEdgeID(nextLoopID));
                                                    int candidateLoopIndex = -1;
                                                    for (int i = 0; i < tlOnlyLoops.Count; ++i)
                                                    {
                                                        if (edEdgeHelper.ContainLoop(tlOnlyLoops[i]))
                                                        {
                                                            candidateLoopIndex = tlOnlyLoops[i];
                                                            break;
                                                        }
                                                    }
                                                    // No unvisited loop shares that edge, so the run
                                                    // ends. The next run starts at an unvisited loop
                                                    // whose edge is sharp, or else at the last unvisited
                                                    // loop.
                                                    if (candidateLoopIndex == -1) // current edge is sharp // first case
                                                    {
                                                        if (tlIntersectLoops.Count > 1)
                                                        {
                                                            planeNormalSum.Normalize();
                                                        }

                                                        foreach ( var loop in tlIntersectLoops)
                                                        { 
                                                            LoopNormals[loop] = planeNormalSum;
                                                        }

                                                        tlIntersectLoops.Clear();

                                                        planeNormalSum = Vector3.zero;
                                                        loopID = -1;
                                                        for (int i = 0; i < tlOnlyLoops.Count; ++i)
                                                        {
                                                            loopID = tlOnlyLoops[i];
                                                            if (SharpEdge[loopPool.GetEdgeID(tlOnlyLoops[i])])
                                                            {
                                                                break;
                                                            }
                                                        }
                                                    }
                                                    else
                                                    {
                                                        loopID = candidateLoopIndex;
                                                        // The candidate continues across the edge, but its
                                                        // own edge is sharp, so the current run is written
                                                        // out and a new run starts at the candidate.
                                                        if (SharpEdge[loopPool.GetEdgeID(loopID)]) // second case
                                                        {
                                                            if (tlIntersectLoops.Count > 1)
                                                            {
                                                                planeNormalSum.Normalize();
                                                            }

                                                            foreach (var loop in tlIntersectLoops)
                                                            {
                                                                LoopNormals[loop] = planeNormalSum;
                                                            }

                                                            tlIntersectLoops.Clear();

                                                            planeNormalSum = Vector3.zero;
                                                        }
                                                    }


                                                    planeNormalSum += GetPlane(loopPool.GetFaceID(loopID), true).Normal;
                                                    tlIntersectLoops.Add(loopID);
                                                    tlOnlyLoops.Remove(loopID);
                                                } // Judge candidate


                                                // Writes out the final run once every loop has been
                                                // visited.
                                                if (tlIntersectLoops.Count > 0)
                                                {
                                                    if (tlIntersectLoops.Count > 1)
                                                    {
                                                        planeNormalSum.Normalize();
                                                    }

                                                    foreach (var loop in tlIntersectLoops)
                                                    {
                                                        LoopNormals[loop] = planeNormalSum;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // Merges this range's bounds and loose-vertex changes, adding before
                            // removing as in the edge pass.
                            lock (boundsLock)
                            {
                                if (tlAABB.Collected)
                                {
                                    bounds.Add(tlAABB);
                                }
                                vertexOnly.UnionWith(tlOnlyVertices);
                                vertexOnly.ExceptWith(tlIntersectVertices);
                            }
                        });

                    // Sorted so the list does not depend on thread timing.
                    OnlyVertices.Clear();
                    OnlyVertices.AddRange(vertexOnly);
                    OnlyVertices.Sort();
                }

                var loops = loopPool.Loops;
                if (loops.Length != 0)
                {
                    var loopIterRange = Partitioner.Create(0, loops.Length);

                    UMXParallel.ForEach(loopIterRange,
                        (range, loopState) =>
                        {
                            for (int loopID = range.Item1; loopID < range.Item2; ++loopID)
                            {
                                // Dead loops get a zero position and an up normal in their slots.
                                if (!loopPool.IsAlive(loopID))
                                {
                                    LoopPositions[loopID] = Vector3.zero;
                                    LoopNormals[loopID] = Vector3.up;
                                    continue;
                                }

                                // A live loop copies its vertex position only when its Positions
                                // flag is set, and the flag is cleared.
                                if (LoopUpdateHint[loopID].ResetHint(EdLoopHint.Positions))
                                {
                                    var LoopHelper = new EdLoopHelper(edMesh, loopID);
                                    LoopPositions[loopID] = LoopHelper.VertexPos;
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Refreshes the UVs of loops whose UVs flag is set. Channel 0 falls back to planar
        /// coordinates from the position and face normal when the loop has no UV ID; enabled higher
        /// channels fall back to zero. Planes are updated first, so the GetPlane calls inside the
        /// parallel loop find their flags clear and only read.
        /// </summary>
        private void UpdateUVsCache()
        {
            var vertexPool = edMesh.VertexPool;
            var loopPool = edMesh.LoopPool;
            var facePool = edMesh.FacePool;
            var edgePool = edMesh.EdgePool;
            var loops = loopPool.Loops;

            if (loops.Length != 0)
            {
                UpdateAllPlanes();
                var loopIterRange = Partitioner.Create(0, loops.Length);

                UMXParallel.ForEach(loopIterRange,
                    (range, loopState) =>
                    {
                        for (int loopID = range.Item1; loopID < range.Item2; ++loopID)
                        {
                            if (!loopPool.IsAlive(loopID)) continue;
                            if (LoopUpdateHint[loopID].ResetHint(EdLoopHint.UVs))
                            {
                                var LoopHelper = new EdLoopHelper(edMesh, loopID);
                                if (LoopHelper.GetUVID(0) != -1)
                                {
                                    LoopUVs[0][loopID] = LoopHelper.GetUV(0);
                                }
                                else
                                {
                                    var vertexPos = LoopHelper.VertexPos;
                                    var faceNormal = edMesh.MeshCache.GetPlane(loopPool.GetFaceID(loopID)).Normal;
                                    LoopUVs[0][loopID] = UMXUtility.CalculateTexCoords(vertexPos, faceNormal);
                                }
                                for(int i = 1; i < EdLoopPool.MaxUVChannel; ++i)
                                {
                                    if (uvPoolEnabled[i])
                                    {
                                        if (LoopHelper.GetUVID(i) != -1)
                                        {
                                            LoopUVs[i][loopID] = LoopHelper.GetUV(i);
                                        }
                                        else
                                        {
                                            LoopUVs[i][loopID] = Vector2.zero;
                                        }
                                    }
                                }
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Copies each live loop's vertex color on every call, without checking loop flags; does
        /// nothing when the vertex pool has no colors.
        /// </summary>
        private void UpdateColorsCache()
        {
            var loopPool = edMesh.LoopPool;
            if (!edMesh.VertexPool.IsColorsEnabled)
            {
                return;
            }
            var loops = loopPool.Loops;
            if (loops.Length != 0)
            {
                var loopIterRange = Partitioner.Create(0, loops.Length);

                UMXParallel.ForEach(loopIterRange,
                    (range, loopState) =>
                    {
                        for (int loopID = range.Item1; loopID < range.Item2; ++loopID)
                        {
                            if (loopPool.IsAlive(loopID))
                            {
                                var LoopHelper = new EdLoopHelper(edMesh, loopID);
                                LoopColors[loopID] = LoopHelper.VertexColor;
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Copies vertex bone weights into the loops whose BoneWeight flag is set, for rigged
        /// meshes only.
        /// </summary>
        private void UpdateBoneWeightsCache()
        {
            var loopPool = edMesh.LoopPool;
            var vertexPool = edMesh.VertexPool;

            if (!edMesh.IsRiggingMeshEnabled())
            {
                return;
            }
            var loops = loopPool.Loops;
            if (loops.Length != 0)
            {
                var loopIterRange = Partitioner.Create(0, loops.Length);

                UMXParallel.ForEach(loopIterRange,
                    (range, loopState) =>
                    {
                        for (int loopID = range.Item1; loopID < range.Item2; ++loopID)
                        {
                            if (loopPool.IsAlive(loopID) && LoopUpdateHint[loopID].ResetHint(EdLoopHint.BoneWeight))
                            {
                                var LoopHelper = new EdLoopHelper(edMesh, loopID);
                                LoopBoneWeights[loopID] = vertexPool.GetBoneWeight(LoopHelper.VertexID);
                            }
                        }
                    });
            }
        }

        /// <summary>
        /// Returns whether any bound bone transform reports hasChanged, and can reset those flags;
        /// returns false when no bones are bound.
        /// </summary>
        public bool DetectTransformHasChanged(bool hasChangedReset = false)
        {
            if (BindBones == null)
            {
                return false;
            }
            bool hasChanged = false;
            for (int i = 0; i < BindBones.Length; ++i)
            {
                if (BindBones[i] != null)
                {
                    hasChanged |= BindBones[i].hasChanged;
                    if (hasChangedReset)
                    {
                        BindBones[i].hasChanged = false;
                    }
                }
            }
            return hasChanged;
        }

        /// <summary>
        /// Skins vertex positions on the CPU. It returns false only when no bones are bound and
        /// true otherwise. It recomputes first when the version check reports position, weight or
        /// transform changes since the last run, and otherwise keeps the previous array.
        /// </summary>
        private bool UpdateAnimatedPositionCache()
        {
            if (BindBones == null)
            {
                return false;
            }

            var edBuildHint = EdBuildHint.None;
            animatedBuildVersion.BuildCheck(edMesh.BuildVersion, ref edBuildHint);
            // The version is recorded before computing, so a later call sees no change until the
            // mesh version moves again.
            animatedBuildVersion = edMesh.BuildVersion;

            if (edBuildHint.CheckHint(EdBuildHint.Positions) || edBuildHint.CheckHint(EdBuildHint.Weight) || edBuildHint.CheckHint(EdBuildHint.Transform))
            {
                if (AnimatedVertexPositions?.Length != VertexCacheSize)
                {
                    Array.Resize(ref AnimatedVertexPositions, VertexCacheSize);
                }

                /// 캐쉬되는 시점에 애니메이션 클립의 모든 시점의 프레임에서 이런 컴퍼넌트 계산을 하고 있기 때문에 굉장히 무겁다.
                /// 3dsmax에서는 bone 좌표축이 -Z를 보지만 유니티에서는 bone 좌표축이 Z를 바라본다.
                /// 이러한 이유로 3dsmax에서 export된 bone정보에 pose정보를 가지고 있던 것을 제거한다.
                /// 제거하기 위해서는 우선 vertex 정보를 bone의 로컬에서 제거하기 위해 pose matrix^-1를 미리 곂해준다.
                /// 그리고 각 버텍스의 position 정보에 스키닝을 곱해서 스키닝을 풀어준다.
                /// 이 과정에서 애니메이션이 클립의 모든 프레임에서 계산된다.
                /// 이렇게 계산된 vertex가 바인드되어 있는 본들의 포즈 정보를 곱해준다.
                var matrices = new Matrix4x4[BindBones.Length];
                // Each matrix takes a vertex through the pose, then the bone's current world
                // transform, then the inverse modeler transform, ending in the modeler's local
                // space. For a missing bone, only the pose and the modeler inverse are applied.
                // The matrices are indexed in bindBones order.
                for (int i = 0; i < BindBones.Length; ++i)
                {
                    if (BindBones[i] != null)
                    {
                        matrices[i] = modelerTransform.worldToLocalMatrix * BindBones[i].localToWorldMatrix * BindBonesPose[i];
                    }
                    else
                    {
                        matrices[i] = modelerTransform.worldToLocalMatrix * BindBonesPose[i];
                    }

                }

                var vertexPool = edMesh.VertexPool;
                var vertices = vertexPool.Vertices;

                var vertexIterRange = Partitioner.Create(0, vertices.Length);
                UMXParallel.ForEach(vertexIterRange,
                    (range, loopCacheState) =>
                    {
                        BoneWeight boneWeight = new BoneWeight();

                        for (int vertexID = range.Item1; vertexID < range.Item2; ++vertexID)
                        {
                            if (!vertexPool.IsAlive(vertexID))
                            {
                                AnimatedVertexPositions[vertexID] = Vector3.zero;
                            }
                            else
                            {
                                // Linear blend: each slot with a nonzero weight and a valid index
                                // adds its matrix times the base position, scaled by the weight.
                                // Example: weight 0.75 on a bone that moves points 2 along x and
                                // 0.25 on an identity bone take the origin to (1.5, 0, 0).
                                // Original bone indices go through bindBoneIndices to reach their
                                // matrix.
                                boneWeight = edMesh.VertexPool.BoneWeights[vertexID];
                                var basePosition = vertexPool.GetPos(vertexID);
                                // Reset so that a vertex whose first slot is skipped still starts
                                // its sum from zero.
                                AnimatedVertexPositions[vertexID] = Vector3.zero;
                                if (boneWeight.weight0 != 0 && boneWeight.boneIndex0 != -1)
                                {
                                    AnimatedVertexPositions[vertexID] = matrices[bindBoneIndices[boneWeight.boneIndex0]].MultiplyPoint(basePosition) * boneWeight.weight0;
                                }

                                if (boneWeight.weight1 != 0 && boneWeight.boneIndex1 != -1)
                                {
                                    AnimatedVertexPositions[vertexID] += matrices[bindBoneIndices[boneWeight.boneIndex1]].MultiplyPoint(basePosition) * boneWeight.weight1;
                                }

                                if (boneWeight.weight2 != 0 && boneWeight.boneIndex2 != -1)
                                {
                                    AnimatedVertexPositions[vertexID] += matrices[bindBoneIndices[boneWeight.boneIndex2]].MultiplyPoint(basePosition) * boneWeight.weight2;
                                }

                                if (boneWeight.weight3 != 0 && boneWeight.boneIndex3 != -1)
                                {
                                    AnimatedVertexPositions[vertexID] += matrices[bindBoneIndices[boneWeight.boneIndex3]].MultiplyPoint(basePosition) * boneWeight.weight3;
                                }
                            }
                        }
                    });
            }
            return true;
        }

        /// <summary>
        /// Runs the skinning update on each read; null means no bones are bound.
        /// </summary>
        public Vector3[] GetAniamtedVertexPositions
        {
            get
            {
                if (UpdateAnimatedPositionCache() == false)
                {
                    return null;
                }
                return AnimatedVertexPositions;
            }
        }

        /// <summary>
        /// Order matters. UpdateCache computes the base positions, normals, UVs and colors.
        /// ExtraBuild then overrides them with custom normals, hotspot UVs, face UV parameters and
        /// face colors. Triangles are built last.
        /// </summary>
        public void MeshCacheBuild()
        {
            UpdateCache();
            ExtraBuild();
            UpdateAllTriangles();
        }

        /// <summary>
        /// Applies per-element overrides on top of the base cache; each block is gated by its extra
        /// pool or setting and runs in parallel over that pool.
        /// </summary>
        private void ExtraBuild()
        {
            var vertexPool = edMesh.VertexPool;
            var loopPool = edMesh.LoopPool;
            var facePool = edMesh.FacePool;
            var edgePool = edMesh.EdgePool;


            {
                var customNormalPool = edMesh.GetExtraPool<EdCustomNormalPool>(false);
                if (customNormalPool != null && customNormalPool.CustomNormals.Length > 0)
                {
                    UMXParallel.ForEach(Partitioner.Create(0, customNormalPool.CustomNormals.Length),
                        (range, loopState) =>
                        {
                            /// 노말을 수정하는데 vertex를 갱신한 다음에 할 수 있게 하기위해서 external 노말을 수정하면 해당 애드온이 영향을 미치는 pool을 true로 해둔 다음 이 곳에서 
                            for (int customID = range.Item1; customID < range.Item2; ++customID)
                            {
                                if (!customNormalPool.IsAlive(customID)) continue;
                                var customNormal = customNormalPool.CustomNormals[customID];

                                int loopID = customNormal.loopID;
                                // Only loops flagged by the position pass are changed, and their
                                // flag is cleared. The custom normal is therefore applied once to
                                // each freshly computed normal, instead of stacking on one already
                                // adjusted.
                                if (!loopPool.IsAlive(loopID) || !ExtraNormalUpdate[loopID]) continue;
                                LoopNormals[loopID] = customNormal.customNormal * LoopNormals[loopID];
                                ExtraNormalUpdate[loopID] = false;
                            }
                        });
                }
            }

            // Auto-hotspot UVs on channel 0, for live faces that are flagged and not marked
            // unwrapped.
            if (edMesh.autoHotspotUVChannel != 0 && facePool.Faces.Length != 0 && edMesh.autoHotspot != null)
            {
                var faces = facePool.Faces;

                var autoHotspot = edMesh.autoHotspot;
                UMXParallel.ForEach(Partitioner.Create(0, faces.Length),
                    (range, loopState) =>
                    {
                        var tlPts = new List<Vector2>();
                        var tlPts3d = new List<Vector3>();
                        var tlVertexID2Index = new Dictionary<int, int>();
                        var tlAABB = new AABB();

                        for (int faceID = range.Item1; faceID < range.Item2; ++faceID)
                        {
                            if (!facePool.IsAlive(faceID) || !ExtraHotspotUpdate[faceID] || facePool.GetUnwrapFlag(faceID)) continue;
                            ExtraHotspotUpdate[faceID] = false;

                            var newPlaneNormal = GetPlane(faceID);
                            // Projects onto a plane through the origin with the reversed face
                            // normal; only the 2D in-plane coordinates are used.
                            var planeEx = new PlaneEx(-newPlaneNormal.Normal, 0);
                            tlPts.Clear();
                            tlPts3d.Clear();
                            tlVertexID2Index.Clear();
                            tlAABB.Reset();

                            // Collects each loop's projected point, its 3D position, a map from
                            // vertex ID to local index, and the 2D box around the points.
                            foreach (int refineLoopID in new FaceLoopIter(edMesh, faceID))
                            {
                                var point2d = planeEx.ToPlaneCoord(LoopPositions[refineLoopID]);
                                tlVertexID2Index.Add(loopPool.GetVertexID(refineLoopID), tlPts.Count); // face vertex local index
                                tlPts3d.Add(LoopPositions[refineLoopID]);
                                tlPts.Add(point2d);
                                tlAABB.Add(point2d);
                            }

                            var center2d = (Vector2)tlAABB.GetCenter();
                            // The hotspot data returns the best layout and a rotation; a null
                            // layout leaves the face's UVs as UpdateCache computed them.
                            HotspotLayout optimalLayout = autoHotspot.GetOptimalHotspotData(tlAABB, tlPts, tlPts3d, tlVertexID2Index, planeEx, out var rotation);

                            if (optimalLayout != null)
                            {
                                float angle = CyneZaHotspotUtility.GetRoationAngle(rotation);

                                var optimalRect = optimalLayout.GetRectangle();
                                float cos = Mathf.Cos(angle);
                                float sin = Mathf.Sin(angle);

                                tlAABB.Reset();
                                // 1. 기존 UV 데이터 수정
                                int localVertexIndex = 0; // Local Vertex Index Count for arange
                                foreach (var loopID in new FaceLoopIter(edMesh, faceID))
                                {
                                    // Rotates each projected point about the box center by the
                                    // layout angle. Example: at 90 degrees, an offset of (1, 0)
                                    // from the center becomes (0, 1).
                                    var point = tlPts[localVertexIndex] - center2d;
                                    LoopUVs[0][loopID] = new Vector2(point.x * cos - point.y * sin, point.x * sin + point.y * cos) + center2d;
                                    tlAABB.Add(LoopUVs[0][loopID]);
                                    ++localVertexIndex;
                                }
                                var newCenter = (Vector2)tlAABB.GetCenter();



                                // 2. 핫스팟 적용
                                float tgtXDist = optimalRect.Max.x == optimalRect.Min.x ? 0 : optimalRect.Max.x - optimalRect.Min.x;
                                float tgtYDist = optimalRect.Max.y == optimalRect.Min.y ? 0 : optimalRect.Max.y - optimalRect.Min.y;

                                Vector2 tgtUVCenter = (Vector2)optimalRect.GetCenter();

                                var uvRectSize = new Vector2((tlAABB.Max.x - tlAABB.Min.x), (tlAABB.Max.y - tlAABB.Min.y));

                                // Scales the rotated box to the layout rectangle and centers it
                                // there. An axis with zero size on either side gets scale 0, which
                                // collapses the UVs onto the target center. Example: a 2 by 1 box
                                // into a rectangle from (0,0) to (0.5,0.25) scales both axes by
                                // 0.25, and a UV at center plus (1, 0.5) lands on (0.5, 0.25).
                                float xScale = uvRectSize.x == 0 || tgtXDist == 0 ? 0 : (tgtXDist / uvRectSize.x);
                                float yScale = uvRectSize.y == 0 || tgtYDist == 0 ? 0 : (tgtYDist / uvRectSize.y);

                                foreach (var loopID in new FaceLoopIter(edMesh, faceID))
                                {
                                    var uvPos = LoopUVs[0][loopID];
                                    Vector2 hotspotUV;
                                    hotspotUV.x = (uvPos.x - newCenter.x) * xScale + tgtUVCenter.x;
                                    hotspotUV.y = (uvPos.y - newCenter.y) * yScale + tgtUVCenter.y;
                                    LoopUVs[0][loopID] = hotspotUV;
                                }
                            }
                        }
                    });
            }

            {
                // Face UV parameters: for each live face not marked unwrapped, each listed channel
                // gets planar coordinates from the loop position and face normal, transformed by
                // the parameters about pivot (0.5, 0.5).
                var faceUVParamPool = edMesh.GetExtraPool<EdFaceUVParamPool>(false);
                if (faceUVParamPool != null && faceUVParamPool.FaceUVParams.Length > 0)
                {
                    UMXParallel.ForEach(Partitioner.Create(0, faceUVParamPool.FaceUVParams.Length),
                        (range, loopState) =>
                        {
                            for (int i = range.Item1; i < range.Item2; ++i)
                            {
                                if (!faceUVParamPool.IsAlive(i)) continue;
                                var faceUVParam = faceUVParamPool.FaceUVParams[i];
                                int faceID = faceUVParam.faceID;
                                if (!facePool.IsAlive(faceID)) continue;
                                if (facePool.GetUnwrapFlag(faceID)) continue;
                                
                                foreach (int loopID in new FaceLoopIter(edMesh, faceID))
                                {
                                    for (int j = 0; j < faceUVParam.uvParams.Count; ++j)
                                    {
                                        var normal = edMesh.MeshCache.GetPlane(loopPool.GetFaceID(loopID)).Normal;
                                        var pt = UMXUtility.CalculateTexCoords(LoopPositions[loopID], normal);
                                        LoopUVs[faceUVParam.uvParams[j].uvChannel][loopID] = UMXUtility.TransformUV(pt, faceUVParam.uvParams[j], Vector2.one * 0.5f);
                                    }
                                }
                            }
                        });
                }

            }
            {
                // Face colors override the colors of every loop of the face, when the vertex pool
                // has colors.
                var faceColorPool = edMesh.GetExtraPool<EdFaceColorPool>(false);
                if (vertexPool.IsColorsEnabled && faceColorPool != null && faceColorPool.FaceColors.Length > 0)
                {
                    UMXParallel.ForEach(Partitioner.Create(0, faceColorPool.FaceColors.Length),
                        (range, loopState) =>
                        {
                            /// 면에 색깔 설정 된 것.
                            for (int i = range.Item1; i < range.Item2; ++i)
                            {
                                if (!faceColorPool.IsAlive(i)) continue;
                                var faceColorAck = faceColorPool.FaceColors[i];
                                int faceID = faceColorAck.faceID;
                                if (!facePool.IsAlive(faceID)) continue;
                                foreach (var loopID in new FaceLoopIter(edMesh, faceID))
                                {
                                    LoopColors[loopID] = faceColorAck.color32;
                                }
                            }
                        });
                }
            }
        }

        /// <summary>
        /// Makes every UV ID its own root before the islands are rebuilt.
        /// </summary>
        private void ResetUVSortArray()
        {
            SyncUVCachePool();
            for (int i = 0; i < uvIslandIDSortArray.Length; ++i)
            {
                uvIslandIDSortArray[i] = i;
            }
        }

        /// <summary>
        /// Groups live faces by island root for each unwrapped channel, using the UV ID of each
        /// face's entry loop. Each dictionary value is a tuple whose list is shared by reference,
        /// so adding to the copy from TryGetValue updates the stored list. An island keeps the
        /// channel of the face that created it.
        /// </summary>
        private void CollectUVIslands()
        {
            uvIslandFaceIDs.Clear();
            var facePool = edMesh.FacePool;
            var uvPool = edMesh.UVPool;
            int faceCapacity = facePool.ArrayCapacity;

            for (int faceID = 0; faceID < faceCapacity; ++faceID)
            {
                if (!facePool.IsAlive(faceID)) continue;

                EdFace face = facePool.Get(faceID);
                if (face.unwrappedChannel == 0) continue;

                var loopHelper = new EdLoopHelper(edMesh, face.entryLoop);
                // Walks the channel bits from low to high. Example: unwrappedChannel 0b101 visits
                // channels 0 and 2.
                for (int channelBits = face.unwrappedChannel, channel = 0; channelBits != 0 && channel < EdLoopPool.MaxUVChannel; channelBits >>= 1, ++channel)
                {
                    if ((channelBits & 1) == 0) continue;

                    int uvID = loopHelper.GetUVID(channel);
                    if (!uvPool.IsAlive(uvID)) continue;

                    int islandID = GetUVsUVIslandID(uvID);
                    if (!uvIslandFaceIDs.TryGetValue(islandID, out var island))
                    {
                        island = (channel, new List<int>());
                        uvIslandFaceIDs.Add(islandID, island);
                    }
                    island.faceIDs.Add(faceID);
                }
            }
        }

        /// <summary>
        /// Find with path compression. A root, or a direct child of a root, returns at once;
        /// otherwise the path is walked and recorded, and every recorded ID is pointed at the root.
        /// Example: parents 5 to 3, 3 to 1 and 1 to 1 give 1 for ID 5 and leave both 5 and 3
        /// pointing at 1. The walk is bounded by the array length; going past it asserts and
        /// returns -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public int GetUVsUVIslandID(int uvID)
        {
            if (uvIslandIDSortArray[uvID] == uvID)
            {
                return uvID;
            }
            if (uvIslandIDSortArray[uvID] == uvIslandIDSortArray[uvIslandIDSortArray[uvID]])
            {
                return uvIslandIDSortArray[uvID];
            }

            uvIslandShorterQueue.Clear();
            uvIslandShorterQueue.Add(uvID);
            uvID = uvIslandIDSortArray[uvID];
            uvIslandShorterQueue.Add(uvID);
            uvID = uvIslandIDSortArray[uvID];

            for (int i = 0; i < uvIslandIDSortArray.Length; ++i)
            {
                if (uvIslandIDSortArray[uvID] == uvID)
                {
                    foreach (int pathID in uvIslandShorterQueue)
                    {
                        uvIslandIDSortArray[pathID] = uvID;
                    }
                    return uvID;
                }
                uvIslandShorterQueue.Add(uvID);
                uvID = uvIslandIDSortArray[uvID];
            }

            Debug.Assert(false);
            return -1;
        }

        /// <summary>
        /// Attaches the second root under the first. Example: joining 7 and 9, both roots, sets the
        /// parent of 9 to 7; joining IDs already in one island changes nothing.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UnionUVsUVIslandID(int uvID0, int uvID1)
        {
            uvID0 = GetUVsUVIslandID(uvID0);
            uvID1 = GetUVsUVIslandID(uvID1);
            if (uvID0 != uvID1)
            {
                uvIslandIDSortArray[uvID1] = uvID0;
            }
        }

        /// <summary>
        /// Rebuilds all UV islands. It resets the union-find, then, for each live face and each
        /// unwrapped channel, unions the UV IDs of all its loops, holes included, with the UV ID of
        /// its first loop. That first UV ID is also stored as the face's seed in
        /// faceUVIslandIDArray. CollectUVIslands then groups faces by root; the UVIsland flags of
        /// live faces are cleared on the way.
        /// </summary>
        public void UpdateAllUVIslandNew()
        {
            ResetUVSortArray();
            var facePool = edMesh.FacePool;
            int faceCapacity = facePool.ArrayCapacity;
            int[] firstUVIDs = new int[8];

            for (int faceID = 0; faceID < faceCapacity; ++faceID)
            {
                if (!facePool.IsAlive(faceID)) continue;

                EdFaceHintExtensions.ResetHint(ref FaceUpdateHint[faceID], EdFaceHint.UVIsland);
                EdFace face = facePool.Get(faceID);
                if (face.unwrappedChannel == 0) continue;

                // -1 marks that no loop of this face has been seen yet for that channel.
                UMXArray.Array.Fill(firstUVIDs, -1);
                foreach (int loopID in new FaceAndHoleLoopIter(edMesh, faceID))
                {
                    var loopHelper = new EdLoopHelper(edMesh, loopID);
                    for (int channelBits = face.unwrappedChannel, channel = 0; channelBits != 0 && channel < EdLoopPool.MaxUVChannel; channelBits >>= 1, ++channel)
                    {
                        if ((channelBits & 1) == 0) continue;

                        if (firstUVIDs[channel] == -1)
                        {
                            firstUVIDs[channel] = loopHelper.GetUVID(channel);
                            faceUVIslandIDArray[channel][faceID] = firstUVIDs[channel];
                        }
                        else
                        {
                            UnionUVsUVIslandID(firstUVIDs[channel], loopHelper.GetUVID(channel));
                        }
                    }
                }
            }

            CollectUVIslands();
        }
    }
}
