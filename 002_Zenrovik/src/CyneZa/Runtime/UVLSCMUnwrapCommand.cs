/*
 * Unwraps faces to UVs with least-squares conformal mapping through libigl, then rotates the
 * result so most near-right UV corners align with the axes. The constructor triangulates the faces
 * through the mesh cache and builds a vertex list keyed by UV id. Verify checks that the face set
 * has a seam or boundary to unwrap from. OnExecute runs LSCM, chooses the rotation and writes the
 * UVs back to every loop of each vertex.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class UVLSCMUnwrapCommand : UVPositionCommand
    {
        /// <summary>
        /// Maps a UV id to its index in vertices, so loops that share a UV id share one LSCM
        /// vertex. For example, a quad split into two triangles that share two UVs gives 4
        /// vertices, not 6.
        /// </summary>
        private Dictionary<int, int> uvID2VertexIndex = new Dictionary<int, int>();
        /// <summary>
        /// For each vertex index, lists every loop id that refers to it; used to write the results
        /// back.
        /// </summary>
        private Dictionary<int, List<int>> vertexIndex2LoopIDs = new Dictionary<int, List<int>>();

        private List<Vector3> vertices = new List<Vector3>();
        private List<int> triangles = new List<int>();
        private List<int> uvIDs = new List<int>();

        [field: SerializeField]
        public int[] FaceIDs { get; set; }

        private UVLSCMUnwrapCommand()
        {
        }

        public UVLSCMUnwrapCommand(CyneZaEditableMesh modelerMesh, IEnumerable<int> inSelectedFaceIDs, int uvChannel)
        {
            this.ModelerMesh = modelerMesh ?? throw new ArgumentNullException(nameof(modelerMesh));
            UVChannel = uvChannel;
            // A null face list falls back to the current selection.
            if (inSelectedFaceIDs == null)
            {
                FaceIDs = GetModeler().GetSelection().GetSelectedFaceIDs().ToArray();
            }
            else
            {
                FaceIDs = inSelectedFaceIDs.ToArray();
            }

            int[] triangle = new int[3];
            foreach (var fi in FaceIDs)
            {
                var trinagleCount = GetEdMesh().MeshCache.GetTriangleCount(GetEdMesh(), fi);
                for (int ti = 0; ti < trinagleCount; ++ti)
                {
                    // The three entries filled into triangle are loop ids.
                    GetEdMesh().MeshCache.GetTriangeIndexRange(fi, ti, ref triangle, 0);
                    for (int tvid = 0; tvid < 3; tvid++)
                    {
                        int loopID = triangle[tvid];
                        var helper = new EdLoopHelper(GetEdMesh(), loopID);
                        if (uvID2VertexIndex.TryGetValue(helper.GetUVID(UVChannel), out var index) == false)
                        {
                            index = vertices.Count;
                            uvID2VertexIndex.Add(helper.GetUVID(UVChannel), index);
                            vertices.Add(helper.VertexPos);
                        }

                        triangles.Add(index);

                        if (vertexIndex2LoopIDs.TryGetValue(index, out var loopIds) == false)
                        {
                            loopIds = new List<int>();
                            vertexIndex2LoopIDs.Add(index, loopIds);
                        }

                        uvIDs.Add(helper.GetUVID(UVChannel));
                        loopIds.Add(loopID);
                    }
                }
            }

            // Holds one entry per triangle corner, so shared UV ids repeat.
            this.UVIDs = uvIDs.ToArray();
        }

        /// <summary>
        /// Looks at the edges of the chosen faces. It returns true at the first edge that touches
        /// an unselected face, that carries 3 or more distinct UV ids among its selected loops, or
        /// that has a single selected face. It returns false when an edge has 3 or more selected
        /// faces, or when no edge qualifies, such as on a closed surface with no UV split.
        /// </summary>
        public override bool Verify()
        {
            HashSet<int> faceIDSet = new HashSet<int>(FaceIDs);

            foreach (var faceID in FaceIDs)
            {
                foreach (var eloopID in new FaceEdgeIter(GetEdMesh(), faceID, false))
                {
                    HashSet<int> uvSet = new HashSet<int>();
                    int validRadialFaceCount = 0;
                    foreach (var loopid in new RadialLoopIter(GetEdMesh(), eloopID))
                    {
                        var helper = new EdLoopHelper(GetEdMesh(), loopid);
                        if (faceIDSet.Contains(helper.FaceID))
                        {
                            uvSet.Add(helper.GetUVID(UVChannel));
                            uvSet.Add(helper.GetPrevLoopUVID(UVChannel));
                            validRadialFaceCount++;
                        }
                        else
                        {
                            return true;
                        }
                    }

                    if (validRadialFaceCount >= 3)
                    {
                        //Duplicated face.
                        return false;
                    }

                    if (uvSet.Count >= 3)
                    {
                        return true;
                    }

                    if (validRadialFaceCount == 1)
                    {
                        //Boundary edge
                        return true;
                    }
                }
            }

            return false;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // The constructor gives every vertex a loop list, so these two counts match.
            Debug.Assert(vertexIndex2LoopIDs.Count == vertices.Count);
            Vector2[] outUVs = new Vector2[vertices.Count];
            UMX3rdParty.UMXlibiglDLL.LibiglDLL.LSCM(vertices.Count, vertices.ToArray(), triangles.Count / 3,
                triangles.ToArray(), outUVs, false);

            Dictionary<int, int> buckets = new Dictionary<int, int>();
            float optimalRotationAngle = 0.0f;

            // For each face corner, this measures the UV angle at the previous loop's UV, between
            // the current loop's UV and the one before it. Corners between 89 and 91 degrees vote
            // for their edge direction, folded into 0 to 90 degrees and stored in hundredths. An
            // edge at 30.25 degrees from up falls in bucket 3025.
            foreach (var fi in FaceIDs)
            {
                foreach (var loopID in new FaceLoopIter(GetEdMesh(), fi, false))
                {
                    var v0 = new EdLoopHelper(GetEdMesh(), loopID);
                    var v1 = new EdLoopHelper(GetEdMesh(), v0.LoopPrevID);
                    var prevUV = outUVs[uvID2VertexIndex[v0.GetUVID(UVChannel)]];
                    var referenceUV = outUVs[uvID2VertexIndex[v0.GetPrevLoopUVID(UVChannel)]];
                    var nextUV = outUVs[uvID2VertexIndex[v1.GetPrevLoopUVID(UVChannel)]];
                    float angle = Vector2.Angle(prevUV - referenceUV, nextUV - referenceUV);
                    if (89.0f < angle && angle < 91.0f)
                    {
                        var degree = Mathf.Repeat(
                                         Vector2.SignedAngle(Vector2.up, prevUV - referenceUV) + 180.0f, 90.0f) *
                                     100.0f;
                        if (buckets.ContainsKey((int)degree))
                        {
                            buckets[(int)degree]++;
                        }
                        else
                        {
                            buckets[(int)degree] = 1;
                        }
                    }
                }
            }

            if (buckets.Count > 0)
            {
                // The bucket with the most votes becomes the angle, so key 3025 gives 30.25
                // degrees. With no near-right corners, the angle stays 0 and nothing is rotated.
                optimalRotationAngle = buckets.OrderByDescending(a => a.Value).First().Key / 100.0f;
            }

            // Rotating by the negative angle turns the voted edge direction back onto an axis,
            // using x' = x cos - y sin and y' = x sin + y cos.
            var sinAngle = Mathf.Sin(-optimalRotationAngle * Mathf.Deg2Rad);
            var cosAngle = Mathf.Cos(-optimalRotationAngle * Mathf.Deg2Rad);

            for (int vi = 0; vi < vertices.Count; vi++)
            {
                foreach (var loopID in vertexIndex2LoopIDs[vi])
                {
                    var ed = new EdLoopHelper(GetEdMesh(), loopID);
                    var helper = new EdUVHelper(GetEdMesh(), ed.GetUVID(UVChannel));
                    helper.UV = new Vector2(outUVs[vi].x * cosAngle - outUVs[vi].y * sinAngle,
                        outUVs[vi].x * sinAngle + outUVs[vi].y * cosAngle);
                }
            }

            UpdateLoops();
        }
    }
}
