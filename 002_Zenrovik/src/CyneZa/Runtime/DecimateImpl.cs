/*
 * The decimate modifier's work: hands the input mesh's triangles to the mesh simplifier and builds
 * the simplified triangles into the modifier's output mesh. Each face is cut into the triangles of
 * the mesh cache; a triangle corner carries its loop's UV in channel 0 and a triangle its face, so
 * that each output triangle keeps its face's material, smoothing group and (where the face is
 * unwrapped) UVs. Ratio is the share of triangles kept; the other properties are the simplifier's
 * options.
 */
using System.Collections.Generic;
using UMX3rdParty.UnityMeshSimplifier;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class DecimateImpl
    {
        public static EdMesh Decimate(EdMesh inputMesh, EdMesh modifierMesh, DecimateModifier.Properties properties)
        {
            var vertexIndices = new Dictionary<int, int>();
            var positions = new List<Vector3>();
            foreach (int vertexID in new VertexIter(inputMesh))
            {
                vertexIndices.Add(vertexID, positions.Count);
                positions.Add(inputMesh.VertexPool.GetPos(vertexID));
            }

            var triangles = new List<int>();
            var uvs = new List<Vector2>();
            var faces = new List<int>();
            int[] triangle = new int[3];
            inputMesh.MeshCache.SyncFaceCachePool();
            foreach (int faceID in new FaceIter(inputMesh))
            {
                int triangleCount = inputMesh.MeshCache.GetTriangleCount(inputMesh, faceID);
                for (int t = 0; t < triangleCount; t++)
                {
                    inputMesh.MeshCache.GetTriangeIndexRange(faceID, t, ref triangle, 0);
                    foreach (int loopID in triangle)
                    {
                        var loopHelper = new EdLoopHelper(inputMesh, loopID);
                        triangles.Add(vertexIndices[loopHelper.VertexID]);
                        int uvID = loopHelper.GetUVID(0);
                        uvs.Add(uvID != -1 ? inputMesh.UVPool.GetUV(uvID) : Vector2.zero);
                    }
                    faces.Add(faceID);
                }
            }

            var simplifier = new MeshSimplifier
            {
                SimplificationOptions = new SimplificationOptions
                {
                    PreserveBorderEdges = properties.PreserveBorderEdges,
                    PreserveUVSeamEdges = properties.PreserveUVSeamEdges,
                    PreserveUVFoldoverEdges = properties.PreserveUVFoldoverEdges,
                    PreserveSurfaceCurvature = properties.PreserveSurfaceCurvature,
                    EnableSmartLink = properties.EnableSmartLink,
                    MaxIterationCount = properties.MaxIterationCount,
                    Agressiveness = properties.Agressiveness,
                },
                Vertices = positions.ToArray(),
                Triangles = triangles.ToArray(),
                UVs = uvs.ToArray(),
                TriangleTags = faces.ToArray(),
            };
            simplifier.SimplifyMesh(properties.Ratio);

            modifierMesh.Empty();
            var newVertexIDs = new int[simplifier.Vertices.Length];
            for (int i = 0; i < newVertexIDs.Length; i++)
            {
                newVertexIDs[i] = modifierMesh.CreateVertex(simplifier.Vertices[i]);
            }
            // Corners of one vertex with the same UV share one UV, as an unwrapped mesh's loops do.
            var newUVIDs = new Dictionary<(int, Vector2), int>();
            for (int t = 0; t < simplifier.TriangleTags.Length; t++)
            {
                int faceID = simplifier.TriangleTags[t];
                int[] vertexIDs = new int[3];
                int[] uvIDs = inputMesh.FacePool.GetUnwrappedChannel(faceID, 0) ? new int[3] : null;
                for (int k = 0; k < 3; k++)
                {
                    int vertex = simplifier.Triangles[t * 3 + k];
                    vertexIDs[k] = newVertexIDs[vertex];
                    if (uvIDs != null)
                    {
                        Vector2 uv = simplifier.UVs[t * 3 + k];
                        if (!newUVIDs.TryGetValue((vertex, uv), out uvIDs[k]))
                        {
                            uvIDs[k] = modifierMesh.CreateUV(uv);
                            newUVIDs.Add((vertex, uv), uvIDs[k]);
                        }
                    }
                }
                int newFaceID = modifierMesh.CreateFace(vertexIDs, uvIDs);
                modifierMesh.FacePool.SetMatID(newFaceID, inputMesh.FacePool.GetMatID(faceID));
                modifierMesh.FacePool.SetSmoothingGroup(newFaceID, inputMesh.FacePool.GetSmoothingMask(faceID));
            }
            return modifierMesh;
        }
    }
}
