/*
 * Stands in for the classic modeller library's migrator: turns a classic modeller into the
 * migration data the new modeller reads as JSON. Corners at the same position share a vertex,
 * corners of a vertex with the same UV share a UV, and each polygon becomes one face with its
 * outline, no holes and a fan triangulation.
 */
using System.Collections.Generic;
using UnityEngine;

namespace zenrovik.UModeler
{
    public static class UModelerMigrator
    {
        public static UModelerMigrationData UModelerMigration(UModeler umodeler)
        {
            var positions = new List<Vector3>();
            var uvs = new List<Vector2>();
            var uvVertexIDs = new List<int>();
            var vertexIndices = new Dictionary<Vector3, int>();
            var uvIndices = new Dictionary<(int, Vector2), int>();
            var faces = new List<UModelerFaceMigrationData>();

            foreach (var polygon in umodeler.polygons)
            {
                var loop = new LoopMigration { vertexIndices = new int[polygon.positions.Length], UVIndices = new int[polygon.positions.Length] };
                for (int i = 0; i < polygon.positions.Length; i++)
                {
                    if (!vertexIndices.TryGetValue(polygon.positions[i], out int vertex))
                    {
                        vertex = positions.Count;
                        vertexIndices.Add(polygon.positions[i], vertex);
                        positions.Add(polygon.positions[i]);
                    }
                    var uv = i < polygon.uvs.Length ? polygon.uvs[i] : Vector2.zero;
                    if (!uvIndices.TryGetValue((vertex, uv), out int uvIndex))
                    {
                        uvIndex = uvs.Count;
                        uvIndices.Add((vertex, uv), uvIndex);
                        uvs.Add(uv);
                        uvVertexIDs.Add(vertex);
                    }
                    loop.vertexIndices[i] = vertex;
                    loop.UVIndices[i] = uvIndex;
                }

                var triangles = new List<int>();
                for (int i = 2; i < loop.vertexIndices.Length; i++)
                {
                    triangles.Add(loop.vertexIndices[0]);
                    triangles.Add(loop.vertexIndices[i - 1]);
                    triangles.Add(loop.vertexIndices[i]);
                }
                faces.Add(new UModelerFaceMigrationData
                {
                    triangulationDatas = new LoopMigration { vertexIndices = triangles.ToArray(), UVIndices = new int[0] },
                    outLoop = loop,
                    innerLoops = new LoopMigration[0],
                    faceMaterialIDs = polygon.materialID,
                    faceSmoothingGroupIDs = polygon.smoothingGroups,
                });
            }

            return new UModelerMigrationData
            {
                VertexPositions = positions.ToArray(),
                UVcoords = uvs.ToArray(),
                UVVertexIDs = uvVertexIDs.ToArray(),
                faceDatas = faces.ToArray(),
                materials = umodeler.materials,
                mirrorData = umodeler.mirror,
                assetPath = string.Empty,
            };
        }
    }
}
