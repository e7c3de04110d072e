/*
 * Splits one face along a drawn path of vertices and rebuilds one side as a new face, carrying its
 * UV mapping over. Check and Assign both gather the two halves of the face between Vertex0ID and
 * Vertex1ID, and a split goes ahead only if each half has at least two vertices. Assign must run
 * before the shelf calls KillElement and CreateElement, because it fills the lists those two read.
 * Those lists are the positions and UVs of the new face and the IDs of loose path edges.
 * KillElement removes the loose edges, and CreateElement builds fresh vertices, UVs and a face
 * from the stored positions.
 */
using System.Collections.Generic;
using System.Linq;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{

    /// <summary>
    /// Stores only plain data (positions, UVs, edge IDs), so the shelf can rebuild the mesh from it
    /// without holding references into the mesh.
    /// </summary>
    public class DuplicateFaceSplitByEdgeCommand : EdMeshShelfCommand, IEdMeshShelfExecutor
    {
        [field: SerializeField]
        public int FaceID { get; set; }
        [field: SerializeField]
        public int Vertex0ID { get; set; }
        [field: SerializeField]
        public int Vertex1ID { get; set; }
        [field: SerializeField]
        public List<int> VertexIDs { get; set; }

        /// <summary>
        /// These are in face winding order: first the vertices of one half of the face, then the
        /// path's inner points in whichever direction closes the polygon.
        /// </summary>
        public List<Vector3> Face0VertexPoses = new List<Vector3>();
        public List<Vector2> Face0UVs = new List<Vector2>();
        /// <summary>
        /// These are path edges that no loop uses. Once the new face is built, they would be left
        /// as stray wire edges.
        /// </summary>
        private List<int> KillEdgeIDs = new List<int>();

        bool IEdMeshShelfExecutor.IsShelfOnly => false;

        /// <summary>
        /// Set only when both halves of the face have UVs. In that case CreateElement also creates
        /// UVs, taken from Face0UVs, which runs parallel to Face0VertexPoses.
        /// </summary>
        public bool IsUnwrapped = false;
        public int NewFaceID;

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

        }

        private void InitailizeShelf()
        {

        }

        private void KillElement()
        {
            // Removes the edges alone, not their vertices, because the path vertices are still
            // used by the remaining geometry.
            GetShelf().KillOnlyEdges(KillEdgeIDs);
        }

        private void CreateElement()
        {
            // The face is built on new vertices made from the stored positions, not on the
            // existing vertex IDs.
            var newVertex0s = GetShelf().CreateVertices(Face0VertexPoses);
            if(IsUnwrapped)
            {
                var uvIDs = GetShelf().CreateUVs(Face0UVs, newVertex0s);
                NewFaceID = GetShelf().CreateFace(newVertex0s, uvIDs, -1, null, false, default(PlaneEx));
            }
            else
            {
                NewFaceID = GetShelf().CreateFace(newVertex0s, null, -1, null, false, default(PlaneEx));
            }
        }

        /// <summary>
        /// Runs the same gathering as Assign without changing anything, so a caller can reject a
        /// path that leaves either half with fewer than two vertices.
        /// </summary>
        public static bool Check(EdMesh edMesh, int inFaceID, int inVertex0ID, int inVertex1ID, List<int> vertexIDs)
        {
            var faceHelper = new EdFaceHelper(edMesh, inFaceID);
            List<int> outLoopVertices, outInwardVertices, outOutLoopVertices, outTemporaryVertices;
            faceHelper.GatherHalfFaceElements(inVertex0ID, inVertex1ID,
                                              out outLoopVertices, out outOutLoopVertices, out outTemporaryVertices);
            faceHelper.GatherHalfFaceElements(inVertex1ID, inVertex0ID,
                                              out outInwardVertices, out outTemporaryVertices, out outOutLoopVertices);

            if (outLoopVertices.Count < 2)
            {
                return false;
            }

            if (outInwardVertices.Count < 2)
            {
                return false;
            }

            return true;
        }

        public void Assign(int inFaceID, int inVertex0ID, int inVertex1ID, List<int> vertexIDs)
        {
            // Resets the shelf to its initialize stage before any of the command's state is
            // rebuilt.
            GetShelf().SetShelfStageClear(EdMeshShelf.ShelfStage.Initailize);

            FaceID = inFaceID;
            Vertex0ID = inVertex0ID;
            Vertex1ID = inVertex1ID;
            var faceHelper = new EdFaceHelper(GetShelf().GetEdMesh(), FaceID);
            List<int> outLoopVertices, outLoopUVs, outInwardVertices, outInwardUVs, outOutLoopVertices;
            // The half that runs from Vertex0 to Vertex1 supplies Face0's vertices and UVs. The
            // reverse half is gathered only for the size check and to see whether it has UVs.
            faceHelper.GatherHalfFaceElements(Vertex0ID, Vertex1ID,
                                              out outLoopVertices, out outOutLoopVertices, out outLoopUVs);
            faceHelper.GatherHalfFaceElements(Vertex1ID, Vertex0ID,
                                              out outInwardVertices, out outOutLoopVertices, out outInwardUVs);

            if (outLoopVertices.Count < 2)
            {
                return;
            }

            if (outInwardVertices.Count < 2)
            {
                return;
            }

            var vertexPool = GetShelf().GetEdMesh().VertexPool;
            var loopPool = GetShelf().GetEdMesh().LoopPool;
            var uvPool = GetShelf().GetEdMesh().UVPool;
            var edgePool = GetShelf().GetEdMesh().EdgePool;

            KillEdgeIDs.Clear();
            Face0VertexPoses.Clear();
            Face0UVs.Clear();

            foreach (var vertexID in outLoopVertices)
            {
                Face0VertexPoses.Add(vertexPool.GetPos(vertexID));
            }

            // A null UV list from either half means the face is not unwrapped, so no UVs are
            // carried over.
            if (outLoopUVs != null && outInwardUVs != null)
            {
                IsUnwrapped = true;

                foreach (var uvID in outLoopUVs)
                {
                    Face0UVs.Add(uvPool.GetUV(uvID));
                }
            }

            // A path of only two vertices is a single straight cut, and Face0 is then just the
            // half loop. Longer paths add their inner points.
            if (vertexIDs.Count > 2)
            {
                var newFace1VertexPoses = new List<Vector3>();

                // The first and last path vertices are skipped, because they already end the half
                // loop.
                for (int i = 1; i < vertexIDs.Count - 1; i++)
                {
                    newFace1VertexPoses.Add(vertexPool.Positions[vertexIDs[i]]);
                }

                // Walks each consecutive pair in the path. For a path [A,X,Y,D], that is A-X, X-Y
                // and Y-D.
                for (int i = 1; i < vertexIDs.Count; i++)
                {
                    var edgeID = GetShelf().GetEdMesh().FindEdgeID(vertexIDs[i - 1], vertexIDs[i]);

                    if (edgeID != -1)
                    {
                        var edgeHelper = new EdEdgeHelper(GetShelf().GetEdMesh(), edgeID);

                        // A loop ID of -1 means no face uses the edge yet.
                        if(edgeHelper.LoopID == -1)
                        {
                            KillEdgeIDs.Add(edgeID);
                        }
                    }
                }

                // The reversed copy is used when the path runs the same way as the half loop and
                // must be walked backward to close the polygon.
                var tempNewFace1VertexPoses = new List<Vector3>(newFace1VertexPoses);
                tempNewFace1VertexPoses.Reverse();

                var newFace1UVs = new List<Vector2>();

                if (IsUnwrapped)
                {
                    // Each new inner point takes its UV by interpolating inside a triangle of the
                    // original face.
                    EdMeshCache.GetTriangulate(GetShelf().GetEdMesh(), FaceID, out int[] triLoops, out int triCount);

                    for (int i = 0; i < newFace1VertexPoses.Count; i++)
                    {
                        float minDistance = float.MaxValue;
                        int triUsedIndex = -1;
                        Vector2 newUV;
                        Vector3 v_to_p = Vector3.zero;
                        for (int j = 0; j < triCount; j++)
                        {
                            Vector3[] v = new Vector3[3];

                            v[0] = vertexPool.Positions[loopPool.GetVertexID(triLoops[j * 3 + 0])];
                            v[1] = vertexPool.Positions[loopPool.GetVertexID(triLoops[j * 3 + 1])];
                            v[2] = vertexPool.Positions[loopPool.GetVertexID(triLoops[j * 3 + 2])];

                            var barycentric = MathUtility.GetBarycentricCoords(newFace1VertexPoses[i], v);
                            // Coordinates that are all non-negative within 0.001 are taken as the containing
                            // triangle, and the search stops at the first one found.
                            if (barycentric.x >= -0.001f && barycentric.y >= -0.001f && barycentric.z >= -0.001f)
                            {
                                v_to_p = barycentric;
                                triUsedIndex = j;
                                break;
                            }

                            if (barycentric.sqrMagnitude < minDistance)
                            {
                                minDistance = barycentric.sqrMagnitude;
                                v_to_p = barycentric;
                                triUsedIndex = j;
                            }
                        }

                        // The UV is the barycentric blend of the triangle's three corner UVs. For
                        // example, coordinates (0.5, 0.5, 0) give the midpoint of uv0 and uv1.
                        if (triUsedIndex != -1)
                        {
                            var uv0 = uvPool.UVs[loopPool.GetUVID(triLoops[triUsedIndex * 3 + 0])];
                            var uv1 = uvPool.UVs[loopPool.GetUVID(triLoops[triUsedIndex * 3 + 1])];
                            var uv2 = uvPool.UVs[loopPool.GetUVID(triLoops[triUsedIndex * 3 + 2])];

                            newUV = v_to_p.x * uv0;
                            newUV += v_to_p.y * uv1;
                            newUV += v_to_p.z * uv2;
                        }
                        else
                        {
                            // If no triangle was picked, the point gets a zero UV and a warning,
                            // so the face can still be built.
                            newUV = Vector2.zero;
                            Debug.LogWarning("SplitFace UV Error.");
                        }

                        newFace1UVs.Add(newUV);
                    }
                }

                var newFace1UVsReverse = new List<Vector2>(newFace1UVs);
                newFace1UVsReverse.Reverse();

                // Example: loop [A,B,C,D] with path [A,X,Y,D] appends Y,X, giving A,B,C,D,Y,X,
                // which closes back to A. If the loop runs D…A, the else branch appends X,Y
                // instead. If neither end matches, no path points are added.
                if (outLoopVertices[0] == vertexIDs[0] && outLoopVertices[outLoopVertices.Count - 1] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face0VertexPoses.AddRange(tempNewFace1VertexPoses);

                    if (IsUnwrapped)
                    {
                        Face0UVs.AddRange(newFace1UVsReverse);
                    }
                }
                else if (outLoopVertices[outLoopVertices.Count - 1] == vertexIDs[0] && outLoopVertices[0] == vertexIDs[vertexIDs.Count - 1])
                {
                    Face0VertexPoses.AddRange(newFace1VertexPoses);

                    if (IsUnwrapped)
                    {
                        Face0UVs.AddRange(newFace1UVs);
                    }
                }
            }
        }
    }

}
