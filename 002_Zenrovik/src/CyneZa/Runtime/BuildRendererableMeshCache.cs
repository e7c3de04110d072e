/*
 * Copies an EdMesh's cached per-loop data into a RenderableMesh's Unity Mesh and renderer,
 * rewriting only the parts flagged as changed. BuildRenderableMesh turns the gap between the last
 * built version and the mesh's current BuildVersion into an EdBuildHint. WriteRenderableMeshCache
 * may widen that hint, then uploads vertices, normals, UVs, colors, bone weights and per-material
 * triangle lists for the flags that are set. Afterwards the version is stored. Bone weights and
 * per-material triangle counts are computed in parallel partitions. The per-material index arrays
 * persist between calls and only grow.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    // For BuildRendererableMesh can be used in a thread other than the main thread.
    public class BuildRendererableMeshCache
    {
        /// <summary>
        /// Version recorded at the end of the last build. BuildCheck compares it with the mesh's
        /// current version to add hint flags, and ClearCache swaps it for a fresh EdBuildVersion so
        /// the next comparison starts over.
        /// </summary>
        private EdBuildVersion cacheOptimizedBuildVersion = new EdBuildVersion();

        private int cacheUsedSize = 0;
        /// <summary>
        /// One index array per material slot, kept across builds and reused. An array can be longer
        /// than its current triangle count times three, so only the counted prefix is passed to
        /// SetTriangles.
        /// </summary>
        private int[][] cacheMeshTriangles = null;

        private AABB Bounds;

        ///<summary>Loop Element Size</summary>
        public int ElementSize
        {
            // Set from the mesh cache's LoopCacheSize on each build. It is the count for every
            // per-loop attribute upload and decides the index format.
            get => this.cacheUsedSize;
        }

        public EdBuildVersion CacheOptimizedBuildVersion
        {
            get => this.cacheOptimizedBuildVersion;
        }


        public void BuildRenderableMesh(EdMesh edMesh, RenderableMesh renderableMesh)
        {
            EdBuildHint hint = EdBuildHint.None;
            this.cacheOptimizedBuildVersion.BuildCheck(edMesh.BuildVersion, ref hint);
            WriteRenderableMeshCache(edMesh, renderableMesh, hint);
            this.cacheOptimizedBuildVersion = edMesh.BuildVersion;
        }

        private void WriteRenderableMeshCache(EdMesh edMesh, RenderableMesh renderableMesh, EdBuildHint hint)
        {
            var cache = edMesh.MeshCache;
            cache.MeshCacheBuild();
            // Skinned, Not skinned check 
            if (renderableMesh.SkinnedMesh != edMesh.IsRiggingMeshEnabled())
            {
                // Switching between skinned and non-skinned adds the Weight flag, so bone weights
                // are rewritten below even when the version check did not ask for it.
                hint |= EdBuildHint.Weight;
                renderableMesh.SkinnedMesh = edMesh.IsRiggingMeshEnabled();
            }

            var mesh = renderableMesh.SharedMesh;
            Renderer renderer = renderableMesh.MeshRendererInst;

            cacheUsedSize = cache.LoopCacheSize;

            if (!cache.IsUVEnable(1))
            {
                var uv2 = mesh.uv2;
                if (uv2 != null && uv2.Length != 0)
                {
                    mesh.uv2 = null;
                    // This is an assignment, not an OR. A stale second UV channel forces every
                    // flag, including the Clear and the index rebuild.
                    hint = EdBuildHint.All; // All
                }
            }

            if (hint.CheckHint(EdBuildHint.Indices))
            {
                mesh.Clear();
                // More than 65535 loops need 32-bit indices. For example, 70000 loops give UInt32,
                // while 65535 loops (highest index 65534) still fit UInt16. Clear runs first, so
                // the attributes below are written into an emptied mesh.
                mesh.indexFormat = ElementSize > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            }

            if (hint.CheckHint(EdBuildHint.Positions))
            {
                mesh.SetVertices(cache.LoopPositions, 0, ElementSize);
                mesh.SetNormals(cache.LoopNormals, 0, ElementSize);
            }

            if (hint.CheckHint(EdBuildHint.UVs))
            {
                for (int i = 0; i < EdLoopPool.MaxUVChannel; ++i)
                {
                    if (cache.IsUVEnable(i))
                    {
                        mesh.SetUVs(i, cache.LoopUVs[i], 0, ElementSize);
                    }
                    else
                    {
                        // If I do not have UVChannel, remove it. 
                        switch (i)
                        {
                            // Channel i maps to Unity's uv(i+1) property. Continue leaves a
                            // channel that is already empty untouched and moves to the next i. A
                            // channel still holding data falls through to the empty-list SetUVs,
                            // which removes it. Channel 0 has no case, so when it is disabled it
                            // always gets an empty list.
                            case 1:
                                if (mesh.uv2 == null) continue;
                                if (mesh.uv2.Length == 0) continue;
                                break;
                            case 2:
                                if (mesh.uv3 == null) continue;
                                if (mesh.uv3.Length == 0) continue;
                                break;
                            case 3:
                                if (mesh.uv4 == null) continue;
                                if (mesh.uv4.Length == 0) continue;
                                break;
                            case 4:
                                if (mesh.uv5 == null) continue;
                                if (mesh.uv5.Length == 0) continue;
                                break;
                            case 5:
                                if (mesh.uv6 == null) continue;
                                if (mesh.uv6.Length == 0) continue;
                                break;
                            case 6:
                                if (mesh.uv7 == null) continue;
                                if (mesh.uv7.Length == 0) continue;
                                break;
                            case 7:
                                if (mesh.uv8 == null) continue;
                                if (mesh.uv8.Length == 0) continue;
                                break;
                        }

                        mesh.SetUVs(i, new List<Vector2>());
                    }
                }
            }

            if (edMesh.IsColorsEnabled())
            {
                if (hint.CheckHint(EdBuildHint.Colors))
                {
                    mesh.SetColors(cache.LoopColors, 0, ElementSize);
                }
            }

            var smr = renderer as SkinnedMeshRenderer;
            if (edMesh.IsRiggingMeshEnabled() && smr != null)
            {
                if (hint.CheckHint(EdBuildHint.Weight) && cache.LoopBoneWeights.Length > 0)
                {
                    EdLoopPool loopPool = edMesh.LoopPool;
                    BoneWeight[] loopBoneWeights = new BoneWeight[cache.LoopBoneWeights.Length];
                    var partitioner = Partitioner.Create(0, cache.LoopBoneWeights.Length);
                    var defaultBoneWeight = new BoneWeight()
                    {
                        boneIndex0 = 0,
                        boneIndex1 = 0,
                        boneIndex2 = 0,
                        boneIndex3 = 0,
                        weight0 = 1f,
                        weight1 = 0f,
                        weight2 = 0f,
                        weight3 = 0f
                    };

                    // Each index is written by exactly one partition, so the shared output array
                    // needs no lock. Dead loops get full weight on bone 0, so every slot still
                    // holds weights summing to 1.
                    UMXParallel.ForEach(partitioner, (range, loopState) =>
                    {
                        for (int i = range.Item1; i < range.Item2; i++)
                        {
                            if (!loopPool.IsAlive(i))
                            {
                                loopBoneWeights[i] = defaultBoneWeight;
                            }
                            else
                            {
                                cache.SortedBoneWeight(i, ref loopBoneWeights[i]);
                            }
                        }
                    });

                    mesh.boneWeights = loopBoneWeights;
                    mesh.bindposes = cache.BindBonesPose;

                    smr.rootBone = cache.SkinnedMeshRendererRoot;
                    smr.bones = cache.BindBones;
                    Animator _ = cache.AnimationRoot?.GetComponent<Animator>();
                }
            }
            else
            {
                // Reached when rigging is off or the renderer is not a SkinnedMeshRenderer; it
                // clears bone data left from an earlier build.
                mesh.boneWeights = null;
                mesh.bindposes = null;
            }

            if (hint.CheckHint(EdBuildHint.Indices))
            {
                int matCount = renderableMesh.MaterialCount;
                // At least one submesh is always produced, so a renderer with no materials still
                // has slot 0 to hold the faces.
                matCount = matCount <= 0 ? 1 : matCount;
                var meshTriangleLength = new int[matCount];
                var facePool = edMesh.FacePool;

                EdMeshCache faceCache = edMesh.MeshCache;
                faceCache.UpdateAllTriangles();

                if (facePool.Faces.Length != 0)
                {
                    var partitioner = System.Collections.Concurrent.Partitioner.Create(0, facePool.Faces.Length);
                    var faceCollectLock = new object();

                    // Cache IsUnwrappedFaceCache processing in thread for faster processing
                    faceCache.IsUnwrappedFaceCache = false;
                    faceCache.SyncFaceCachePool();

                    // IsUnwrappedFaceCache is reset just before this pass and can only be set to
                    // true inside it, so concurrent writes agree. It ends true if any alive face
                    // has a nonzero unwrap channel.
                    UMXParallel.ForEach(partitioner, (range, loopState) =>
                    {
                        // Each partition sums triangle counts into its own array and merges once
                        // under the lock, keeping the shared totals consistent without a lock per
                        // face.
                        var tmpMeshTriangleLength = new int[matCount];
                        for (int i = range.Item1; i < range.Item2; i++)
                        {
                            if (facePool.IsAlive(i))
                            {
                                int matId = edMesh.FacePool.GetMatID(i);
                                // A material ID outside 0..matCount-1 is logged and rewritten to 0
                                // in the face pool, so that face's triangles are counted in slot
                                // 0.
                                if (matCount <= matId || matId < 0)
                                {
                                    Debug.LogWarning(string.Format("Wrong matID face : {0} matID : {1}", i, matId));
                                    edMesh.FacePool.SetMatID(i, 0);
                                    matId = 0;
                                }

                                if (!faceCache.IsUnwrappedFaceCache)
                                {
                                    short unwrapChannel = facePool.GetUnwrapChannel(i);
                                    if (unwrapChannel != 0)
                                    {
                                        faceCache.IsUnwrappedFaceCache = true;
                                    }
                                }

                                tmpMeshTriangleLength[matId] += edMesh.MeshCache.GetTriangleCount(edMesh, i);
                            }
                        }

                        // collect results
                        lock (faceCollectLock)
                        {
                            for (int j = 0; j < matCount; j++)
                            {
                                meshTriangleLength[j] += tmpMeshTriangleLength[j];
                            }
                        }
                    });
                }

                var xoffsets = new int[matCount];

                // Check the cacheMeshTriangles array size
                if (cacheMeshTriangles == null || cacheMeshTriangles.Length < matCount)
                {
                    var oldMeshTriangles = cacheMeshTriangles;
                    // The outer array grows to matCount and the existing per-material arrays are
                    // carried over. It never shrinks, so slots beyond matCount can remain from
                    // earlier builds.
                    cacheMeshTriangles = new int[matCount][];

                    if (oldMeshTriangles != null)
                    {
                        for (int i = 0; i < oldMeshTriangles.Length && i < cacheMeshTriangles.Length; ++i)
                        {
                            cacheMeshTriangles[i] = oldMeshTriangles[i];
                        }
                    }

                }

                for (int i = 0; i < matCount; ++i)
                {
                    // Reallocate only when an array is too short. For example, 10 triangles need
                    // 30 indices, so an array of 45 from an earlier build is reused.
                    if (cacheMeshTriangles[i] == null || cacheMeshTriangles[i].Length < meshTriangleLength[i] * 3)
                        cacheMeshTriangles[i] = new int[meshTriangleLength[i] * 3];
                }

                var faceIter = new FaceIter(edMesh);
                foreach (int faceID in faceIter)
                {
                    if (edMesh.MeshCache.GetTriangleCount(edMesh, faceID) == 0)
                    {
                        continue;
                    }

                    int matId = edMesh.FacePool.GetMatID(faceID);
                    if (matCount <= matId) {
                        matId = matCount - 1;
                    }
                    // GetTriangeIndexRange writes this face's indices into the material's array
                    // starting at xoffsets[matId] and returns how many it wrote, which becomes the
                    // start for the next face of that material.
                    int offset = edMesh.MeshCache.GetTriangeIndexRange(faceID, ref cacheMeshTriangles[matId], xoffsets[matId]);
                    xoffsets[matId] += offset;
                }

                var eachMatTris = cacheMeshTriangles;

                mesh.subMeshCount = matCount;

                for (int i = 0; i < matCount; i++)
                {
                    if (eachMatTris[i].Length != 0)
                    {
                        // Only the first count-times-three entries are uploaded, so stale indices
                        // at the end of a reused array stay out. A zero-length array holds no
                        // triangles and is skipped.
                        mesh.SetTriangles(eachMatTris[i], 0, meshTriangleLength[i] * 3, i);
                    }
                }
            }

            Bounds = cache.Bounds;
            if (smr != null)
            {
                // A skinned renderer takes its local bounds from the EdMesh's BoundBox and does
                // not recompute them offscreen. The mesh bounds in both branches come from the
                // cache's Bounds.
                smr.localBounds = new UnityEngine.Bounds(edMesh.BoundBox.GetCenter(), edMesh.BoundBox.GetSize());
                smr.updateWhenOffscreen = false;
                mesh.bounds = new UnityEngine.Bounds(Bounds.GetCenter(), Bounds.GetSize());
            }
            else
            {
                mesh.bounds = new UnityEngine.Bounds(Bounds.GetCenter(), Bounds.GetSize());
            }
            var materials = renderableMesh.MeshRendererInst.sharedMaterials;
        }

        /// <summary>It will not instantly process the cache. It marks the cache to be regenerated the next time BuildRenderableMesh is executed.</summary>
        public void ClearCache()
        {
            this.cacheOptimizedBuildVersion = new EdBuildVersion();
        }
    }
}
