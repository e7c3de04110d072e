/*
 * The decimate modifier's work: the input mesh's faces are cut into their triangles (by the mesh
 * cache, with their loops), handed to the mesh simplifier with the modifier's settings, and the
 * triangles that are left become the faces of the output mesh, each with its source face's
 * material and its corners' UVs.
 */
using System.Collections.Generic;
using UMX3rdParty.UnityMeshSimplifier;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public static class DecimateImpl
    {
        public static EdMesh Decimate(EdMesh inEdMesh, EdMesh outEdMesh, DecimateModifier.Properties properties)
        {
            var positions = new List<Vector3>();
            var vertexIndices = new Dictionary<int, int>();
            foreach (int vertexID in new VertexIter(inEdMesh))
            {
                vertexIndices[vertexID] = positions.Count;
                positions.Add(inEdMesh.VertexPool.GetPos(vertexID));
            }

            var triangles = new List<int[]>();
            var faceTags = new List<int>();
            var corners = new List<int[]>();
            var cache = inEdMesh.MeshCache;
            cache.UpdateAllTriangles();
            var loops = new int[0];
            foreach (int faceID in new FaceIter(inEdMesh))
            {
                int triangleCount = cache.GetTriangleCount(inEdMesh, faceID);
                if (loops.Length < triangleCount * 3)
                    loops = new int[triangleCount * 3];
                cache.GetTriangeIndexRange(faceID, ref loops, 0);
                for (int t = 0; t < triangleCount; t++)
                {
                    var triangle = new int[3];
                    var uvs = new int[3];
                    for (int k = 0; k < 3; k++)
                    {
                        int loopID = loops[t * 3 + k];
                        triangle[k] = vertexIndices[inEdMesh.LoopPool.GetVertexID(loopID)];
                        uvs[k] = inEdMesh.LoopPool.GetUVID(loopID);
                    }
                    triangles.Add(triangle);
                    faceTags.Add(faceID);
                    corners.Add(uvs);
                }
            }

            var simplifier = new MeshSimplifier
            {
                PreserveBorderEdges = properties.PreserveBorderEdges,
                MaxIterationCount = properties.MaxIterationCount,
                Agressiveness = properties.Agressiveness,
            };
            simplifier.Initialize(positions, triangles, faceTags, corners);
            simplifier.SimplifyMesh(properties.Ratio);

            outEdMesh.Empty();
            var newVertexIDs = new Dictionary<int, int>();
            var newUVIDs = new Dictionary<(int, int), int>();
            for (int t = 0; t < simplifier.Triangles.Count; t++)
            {
                var vertexIDs = new int[3];
                var uvIDs = new int[3];
                for (int k = 0; k < 3; k++)
                {
                    int index = simplifier.Triangles[t][k];
                    if (!newVertexIDs.TryGetValue(index, out vertexIDs[k]))
                    {
                        vertexIDs[k] = outEdMesh.CreateVertex(simplifier.Vertices[index]);
                        newVertexIDs[index] = vertexIDs[k];
                    }
                    int uvID = simplifier.Corners[t][k];
                    if (!newUVIDs.TryGetValue((uvID, vertexIDs[k]), out uvIDs[k]))
                    {
                        uvIDs[k] = outEdMesh.CreateUV(uvID == -1 ? Vector2.zero : inEdMesh.UVPool.GetUV(uvID));
                        newUVIDs[(uvID, vertexIDs[k])] = uvIDs[k];
                    }
                }
                int newFaceID = outEdMesh.CreateFace(vertexIDs, uvIDs);
                outEdMesh.FacePool.SetMatID(newFaceID, inEdMesh.FacePool.GetMatID(simplifier.TriangleTags[t]));
            }
            return outEdMesh;
        }
    }
}
