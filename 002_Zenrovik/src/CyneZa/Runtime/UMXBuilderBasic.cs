/*
 * The builder that CyneZaEditableMesh uses: it writes the operated EdMesh into the Unity mesh of
 * the RenderableMesh through a BuildRendererableMeshCache, which compares build versions and
 * rewrites only what changed (positions and normals, UVs, colours, bone weights, triangles per
 * material). The picking mesh gets the loop positions and every face's triangles in one submesh.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXBuilderBasic : UMXBuilder
    {
        private readonly BuildRendererableMeshCache renderableMeshCache = new BuildRendererableMeshCache();

        public override EdBuildVersion RenderableMeshVersion => renderableMeshCache.CacheOptimizedBuildVersion;

        public override void BuildVersionReset()
        {
            renderableMeshCache.ClearCache();
        }

        public override void WriteRenderableMesh(EdMesh edMesh, RenderableMesh renderableMesh)
        {
            renderableMeshCache.BuildRenderableMesh(edMesh, renderableMesh);
        }

        public override void WriteRenderableMeshOptimizer(EdMesh edMesh, RenderableMesh renderableMesh)
        {
            renderableMeshCache.BuildRenderableMesh(edMesh, renderableMesh);
        }

        public override void WritePickingMesh(EdMesh edMesh, Mesh mesh)
        {
            var cache = edMesh.MeshCache;
            cache.MeshCacheBuild();
            cache.UpdateAllTriangles();

            int triangleCount = 0;
            foreach (int faceID in new FaceIter(edMesh))
            {
                triangleCount += cache.GetTriangleCount(edMesh, faceID);
            }

            var triangles = new int[triangleCount * 3];
            int offset = 0;
            foreach (int faceID in new FaceIter(edMesh))
            {
                if (cache.GetTriangleCount(edMesh, faceID) != 0)
                {
                    offset += cache.GetTriangeIndexRange(faceID, ref triangles, offset);
                }
            }

            mesh.Clear();
            mesh.indexFormat = cache.LoopCacheSize > 65535 ? IndexFormat.UInt32 : IndexFormat.UInt16;
            mesh.SetVertices(cache.LoopPositions, 0, cache.LoopCacheSize);
            mesh.subMeshCount = 1;
            mesh.SetTriangles(triangles, 0, triangleCount * 3, 0);
            mesh.RecalculateBounds();
        }
    }
}
