/*
 * Splits one face into two along a path of vertices that runs between two of its vertices, as a
 * shelf-based undoable command. Assign gathers the two halves of the face on either side of the
 * endpoints and appends the path's interior vertices to each half in the orientation that closes
 * its loop. For faces with UVs, it also interpolates a UV for every interior vertex from the face
 * triangulation. The shelf then backs up the involved elements, kills the original face and
 * creates the two new faces, turning placeholder UV IDs into UVs created at that point. Check runs
 * the same halving test without storing anything.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{

    // エッジの左右の面を分離する
    public class SplitFaceByEdgeListCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public int FaceID { get; set; }
        [field: SerializeField]
        public int Vertex0ID { get; set; }
        [field: SerializeField]
        public int Vertex1ID { get; set; }
        /// <summary>
        /// Full path including both endpoints; only entries 1 through Count-2 are appended to the
        /// halves.
        /// </summary>
        [field: SerializeField]
        public List<int> VertexIDs { get; set; }
        /// <summary>
        /// IDs of the two created faces, Face0's first; the list is refilled on each CreateElement.
        /// </summary>
        [field: SerializeField]
        public List<int> SplitFaces { get; private set; } = new List<int>();
        public List<int> Face0VertexIDs = new List<int>();
        public List<int> Face1VertexIDs = new List<int>();
        /// <summary>
        /// UV IDs per vertex of each half. Negative entries are placeholders for UVs not yet
        /// created.
        /// </summary>
        public List<int> Face0UVIDs = new List<int>();
        public List<int> Face1UVIDs = new List<int>();
        public List<int> CreateUVIDs = new List<int>();
        /// <summary>
        /// Interpolated UVs for the path interior, in path order, passed to the shelf to create the
        /// new UVs.
        /// </summary>
        public List<Vector2> CreateUVs = new List<Vector2>();
        public bool IsUnwrapped;
        // Methods
        bool IEdMeshShelfExecutor.IsShelfOnly
        {
            get
            {
                return false;
            }
        }

        void IEdMeshShelfExecutor.InitailizeShelf()
        {
            InitailizeShelf();
        }

        void IEdMeshShelfExecutor.KillElement()
        {
            KillElement();
        }

        void IEdMeshShelfExecutor.CreateElement()
        {
            CreateElement();
        }

        void IEdMeshShelfExecutor.ModifyElement()
        {
        } // dummy


        private void InitailizeShelf()
        {
            // Backs up the face and every vertex that the new faces use, endpoints and appended
            // path vertices included.
            this.GetShelf().BackupFace(this.FaceID);
            this.GetShelf().BackupVertex(this.Vertex0ID);
            this.GetShelf().BackupVertex(this.Vertex1ID);
            this.GetShelf().BackupVertices(this.Face0VertexIDs);
            this.GetShelf().BackupVertices(this.Face1VertexIDs);
        }

        private void KillElement()
        {
            this.GetShelf().KillOnlyFace(this.FaceID);
        }

        private void CreateElement()
        {
            SplitFaces.Clear();

            if (IsUnwrapped)
            {
                // 先頭と末尾の頂点を除いた頂点IDのリスト
                List<int> vertexIDsRange = VertexIDs.GetRange(1, VertexIDs.Count - 2);

                // +1することでIDに0と負の値を与えない
                var uvIDs = GetShelf().CreateUVs(CreateUVs, vertexIDsRange);
                // Placeholder -k maps to uvIDs[k-1], so -1 takes the first created UV. The lists
                // are overwritten in place, so after one run they hold only real IDs.
                for (var i = 0; i < Face0UVIDs.Count; i++)
                {
                    if (Face0UVIDs[i] < 0)
                    {
                        Face0UVIDs[i] = uvIDs[-Face0UVIDs[i] - 1];
                    }
                }

                for (var i = 0; i < Face1UVIDs.Count; i++)
                {
                    if (Face1UVIDs[i] < 0)
                    {
                        Face1UVIDs[i] = uvIDs[-Face1UVIDs[i] - 1];
                    }
                }

                SplitFaces.Add(GetShelf().CreateFace(Face0VertexIDs, Face0UVIDs, -1));
                SplitFaces.Add(GetShelf().CreateFace(Face1VertexIDs, Face1UVIDs, -1));
            }
            else
            {
                // Without UVs, both faces are created from vertex IDs alone.
                SplitFaces.Add(GetShelf().CreateFace(Face0VertexIDs, null, -1));
                SplitFaces.Add(GetShelf().CreateFace(Face1VertexIDs, null, -1));
            }
        }

        public static bool Check(EdMesh edMesh, int inFaceID, int inVertex0ID, int inVertex1ID, List<int> vertexIDs)
        {
            EdFaceHelper edFace = new EdFaceHelper(edMesh, inFaceID);

            List<int> vertices0;
            List<int> vertices1;

            List<int> uv0;
            List<int> uv1;
            List<int> tmpUV;

            // Gathering start-to-end and then end-to-start yields the two sides of the face.
            edFace.GatherHalfFaceElements(inVertex0ID, inVertex1ID, out vertices0, out tmpUV, out uv0);
            edFace.GatherHalfFaceElements(inVertex1ID, inVertex0ID, out vertices1, out tmpUV, out uv1);

            // A half needs at least the two endpoints to form a face.
            if (vertices0.Count < 2 || vertices1.Count < 2)
            {
                return false;
            }
            return true;
        }

        public void Assign(int inFaceID, int inVertex0ID, int inVertex1ID, List<int> vertexIDs)
        {
            // Resets the shelf to its initialization stage before the new parameters are stored.
            this.GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);
            this.FaceID = inFaceID;
            this.Vertex0ID = inVertex0ID;
            this.Vertex1ID = inVertex1ID;
            // Copied so that later edits to the caller's list do not change the command.
            this.VertexIDs = new List<int>(vertexIDs);
            EdFaceHelper edFace = new EdFaceHelper(this.GetShelf().GetEdMesh(), this.FaceID);

            List<int> face0Vertices;
            List<int> face1Vertices;

            List<int> face0UV;
            List<int> face1UV;
            List<int> tmpUV;

            edFace.GatherHalfFaceElements(inVertex0ID, inVertex1ID, out face0Vertices, out tmpUV, out face0UV);
            edFace.GatherHalfFaceElements(inVertex1ID, inVertex0ID, out face1Vertices, out tmpUV, out face1UV);

            // On failure Assign stops here, and the face and UV lists keep their previous
            // contents.
            if (face0Vertices.Count < 2 || face1Vertices.Count < 2)
            {
                return;
            }
            Face0VertexIDs.Clear();
            Face1VertexIDs.Clear();
            Face0UVIDs.Clear();
            Face1UVIDs.Clear();
            Face0VertexIDs.AddRange(face0Vertices);
            Face1VertexIDs.AddRange(face1Vertices);

            // The command carries UVs only when both halves return UV lists.
            if (face0UV != null && face1UV != null)
            {
                IsUnwrapped = true;
                Face0UVIDs.AddRange(face0UV);
                Face1UVIDs.AddRange(face1UV);
            }

            // 関数の呼び出し元によって引数(start, end)が逆になる対策
            if (VertexIDs.Count > 2)
            {
                // The path interior: for [a, p, q, b] this is [p, q], and its reverse is [q, p].
                List<int> vertexIDsRange = VertexIDs.GetRange(1, VertexIDs.Count - 2);
                List<int> vertexIDsRangeReverse = new List<int>(vertexIDsRange);
                vertexIDsRangeReverse.Reverse();

                List<int> CreateUVIDsRange = new List<int>();
                if (IsUnwrapped)
                {
                    var vertices = GetShelf().GetEdMesh().VertexPool;
                    var loops = GetShelf().GetEdMesh().LoopPool;
                    var uvs = GetShelf().GetEdMesh().UVPool;

                    // Triangulation of the original face as triples of loop IDs; triangle t uses
                    // entries 3t to 3t+2.
                    EdMeshCache.GetTriangulate(GetShelf().GetEdMesh(), FaceID, out var triangulate, out var triangulateIndexCount);
                    for (int i = 0; i < vertexIDsRange.Count; i++)
                    {
                        float maxScalar = float.MinValue;
                        int maxScalarTriangleIndex = -1;
                        Vector3 maxScalarBarycentricCoords = Vector3.zero;

                        // -1は新規追加なので、０から数える
                        CreateUVIDsRange.Add(-1 - i);

                        for (int t = 0; t < triangulateIndexCount; t++)
                        {
                            var triangle = new[]
                            {
                                vertices.Positions[loops.GetVertexID(triangulate[t * 3 + 0])],
                                vertices.Positions[loops.GetVertexID(triangulate[t * 3 + 1])],
                                vertices.Positions[loops.GetVertexID(triangulate[t * 3 + 2])],
                            };
                            var tempPos = vertices.Positions[vertexIDsRange[i]];

                            Vector3 barycentricCoords = MathUtility.GetBarycentricCoords(tempPos, triangle);
                            // The small negative tolerance lets a vertex lying on a triangle edge
                            // count as inside, and the first such triangle ends the search.
                            if (barycentricCoords.x >= -0.001f && barycentricCoords.y >= -0.001f &&
                                barycentricCoords.z >= -0.001f)
                            {
                                maxScalarBarycentricCoords = barycentricCoords;
                                maxScalarTriangleIndex = t;
                                break;
                            }
                            else if (maxScalar < barycentricCoords.sqrMagnitude)
                            {
                                maxScalar = barycentricCoords.sqrMagnitude;
                                maxScalarBarycentricCoords = barycentricCoords;
                                maxScalarTriangleIndex = t;
                            }
                        }
                        // The UV is the barycentric blend of the triangle's three loop UVs; for
                        // example, (0.5, 0.5, 0) gives the midpoint of the first two corner UVs.
                        if (maxScalarTriangleIndex != -1)
                        {
                            var t = maxScalarTriangleIndex;
                            var uv0 = uvs.UVs[loops.GetUVID(triangulate[t * 3 + 0])];
                            var uv1 = uvs.UVs[loops.GetUVID(triangulate[t * 3 + 1])];
                            var uv2 = uvs.UVs[loops.GetUVID(triangulate[t * 3 + 2])];
                            var barycentricCoords = maxScalarBarycentricCoords;

                            var uv = barycentricCoords.x * uv0;
                            uv += barycentricCoords.y * uv1;
                            uv += barycentricCoords.z * uv2;
                            CreateUVs.Add(uv);
                        }
                        else
                        {
                            // With no triangles to test, the vertex gets UV (0, 0) and a warning
                            // is logged.
                            CreateUVs.Add(Vector2.zero);
                            Debug.LogWarning("SplitFace UV Error.");
                        }
                    }
                }
                List<int> CreateUVIDsRangeReverse = new List<int>(CreateUVIDsRange);
                CreateUVIDsRangeReverse.Reverse();

                // A half running from path start to path end gets the interior reversed. For path
                // [a, p, q, b] and half [a, …, b], the loop continues b, q, p and back to a. A
                // half running end to start gets the interior in path order, and a half matching
                // neither test gets nothing appended.
                if (Face0VertexIDs[0] == vertexIDs[0] && Face0VertexIDs[Face0VertexIDs.Count - 1] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face0VertexIDs.AddRange(vertexIDsRangeReverse);
                    if (IsUnwrapped)
                    {
                        Face0UVIDs.AddRange(CreateUVIDsRangeReverse);
                    }
                }
                else if (Face0VertexIDs[Face0VertexIDs.Count - 1] == vertexIDs[0] && Face0VertexIDs[0] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face0VertexIDs.AddRange(vertexIDsRange);
                    if (IsUnwrapped)
                    {
                        Face0UVIDs.AddRange(CreateUVIDsRange);
                    }
                }

                // Face1 is oriented independently by the same two tests.
                if (Face1VertexIDs[0] == vertexIDs[0] && Face1VertexIDs[Face1VertexIDs.Count - 1] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face1VertexIDs.AddRange(vertexIDsRangeReverse);
                    if (IsUnwrapped)
                    {
                        Face1UVIDs.AddRange(CreateUVIDsRangeReverse);
                        return;
                    }
                }
                else if (Face1VertexIDs[Face1VertexIDs.Count - 1] == vertexIDs[0] && Face1VertexIDs[0] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face1VertexIDs.AddRange(vertexIDsRange);
                    if (IsUnwrapped)
                    {
                        Face1UVIDs.AddRange(CreateUVIDsRange);
                    }
                }
            }
        }
    }
}
