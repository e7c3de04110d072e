/*
 * Turns a mesh face into lists of loop IDs taken three at a time as triangles. Triangulate is the
 * fast path: it copies up to four loop IDs into a six-slot window of the caller's array and, for a
 * hole-free triangle or quad, rewrites that window into one or two triangles. Any other face makes
 * it return false, with the loop count in outVertexNum. TriangulateNGon handles the rest: it fans
 * convex hole-free faces, and otherwise projects the outer loop and hole loops onto the face plane
 * for Poly2Tri. The other helpers test holes, convexity and duplicate positions, and pack integer
 * indices into Color32 RGB bytes.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UMX3rdParty.Poly2Tri;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
    public class Triangulator {
        /// <summary>
        /// Two triangles of three loop IDs each, so the caller's array must hold at least offset +
        /// 6 entries.
        /// </summary>
        public const int stereoTriangleLength = (6);
        /// <summary>
        /// Returns true only for hole-free faces of three or four loops, leaving the triangle loop
        /// IDs from offset onward (three slots for a triangle, six for a quad); outVertexNum always
        /// carries the full loop count.
        /// </summary>
        public static bool Triangulate(EdMesh edMesh, int faceID, int offset, ref int[] stereoTriangles, out int outVertexNum) {
            outVertexNum = 0;
            int entry_hole = edMesh.FacePool.GetEntryHoleID(faceID);
            int first_loop = edMesh.FacePool.GetEntryLoopID(faceID);
            int iter_loop = first_loop;
            if (iter_loop != -1) {
                do {
                    // Only the first four loops are stored, so the window is never overrun by a
                    // large face, while the count keeps running.
                    if (outVertexNum < 4) {
                        stereoTriangles[offset + outVertexNum] = iter_loop;
                    }
                    ++outVertexNum;
                    iter_loop = edMesh.LoopPool.GetLoopNextID(iter_loop);
                }
                while (iter_loop != first_loop);
            }
            // A holed face marks its window with -1 in the first slot and adds every hole loop to
            // the count before returning false.
            if (entry_hole != -1) {
                stereoTriangles[offset] = -1;
                foreach (int hole in new FaceHoleInFaceIter(edMesh, faceID)) {
                    foreach (int loop in new FaceHoleLoopIter(edMesh, hole)) {
                        ++outVertexNum;
                    }
                }
                return false;
            }
            if (outVertexNum > 4) {
                return false;
            }

            if (entry_hole == -1) {
                // A triangle needs no reordering: its three loop IDs already sit in slots 0..2.
                if (outVertexNum == 3)
                {

                }
                else if (outVertexNum == 4) {
                    // With loops a,b,c,d in slots 0..3, true yields (a,b,c),(a,c,d), splitting
                    // along a-c; false yields (a,b,d),(b,c,d), splitting along b-d.
                    if (GetQuadTriangluateType(edMesh, stereoTriangles, offset)) {
                        stereoTriangles[offset + 5] = stereoTriangles[offset + 3];
                        stereoTriangles[offset + 4] = stereoTriangles[offset + 2];
                        stereoTriangles[offset + 3] = stereoTriangles[offset + 0];
                    } else {
                        stereoTriangles[offset + 4] = stereoTriangles[offset + 2];
                        stereoTriangles[offset + 5] = stereoTriangles[offset + 3];
                        stereoTriangles[offset + 3] = stereoTriangles[offset + 1];
                        // Slot 2 reads slot 5 after slot 5 has taken d, so this assignment must
                        // stay last.
                        stereoTriangles[offset + 2] = stereoTriangles[offset + 5];
                    }
                } else {
                    return false;
                }
            } else {
                return false;
            }

            return true;
        }
        /// <summary>
        /// nGonTriangles stays null for faces of fewer than three loops; otherwise it holds loop
        /// IDs, three per triangle.
        /// </summary>
        public static void TriangulateNGon(EdMesh edMesh, int faceID, out int[] nGonTriangles) {
            nGonTriangles = null;

            List<int> faceLoop = new List<int>();
            EdFaceHelper faceHelper = new EdFaceHelper(edMesh, faceID);
            foreach (int it in EdMeshIter.FaceLoop(edMesh, faceID)) {
                faceLoop.Add(it);
            }

            if (faceLoop.Count < 3) {
                return;
            }
            // Fan from the first loop: five loops a..e give three triangles
            // (a,b,c),(a,c,d),(a,d,e), which is 9 entries.
            if (HasHoles(edMesh, faceID) == false && IsConvexHull(edMesh, faceLoop.ToArray(), 0, faceLoop.Count) == true) {
                nGonTriangles = new int[(faceLoop.Count - 2) * 3];
                for (int ii = 0; ii < faceLoop.Count - 2; ++ii) {
                    nGonTriangles[ii * 3] = faceLoop[0];
                    nGonTriangles[ii * 3 + 1] = faceLoop[ii + 1];
                    nGonTriangles[ii * 3 + 2] = faceLoop[ii + 2];
                }
                return;
            }

            List<PolygonPoint> faceLoopPoints = new List<PolygonPoint>();
            foreach (int loop in EdMeshIter.FaceLoop(edMesh, faceID)) {
                EdLoopHelper loopHelper = new EdLoopHelper(edMesh, loop);
                // Each point is projected to 2D on the face plane and carries its loop ID, so the
                // output triangles map straight back to loops.
                Vector2 planarCoord = faceHelper.Plane.ToPlaneCoord(loopHelper.VertexPos);
                faceLoopPoints.Add(new PolygonPoint(planarCoord.x, planarCoord.y, loop));
            }
            if (faceLoopPoints.Count >= 3) {
                Polygon polygon = new Polygon(faceLoopPoints);
                foreach (int hole in new FaceHoleInFaceIter(edMesh, faceID)) {
                    // Dead holes in the face's chain are skipped rather than passed to the
                    // triangulator.
                    if (edMesh.FaceHolePool.IsAlive(hole) == false) {
                        continue;
                    }
                    List<PolygonPoint> holeLoopPoints = new List<PolygonPoint>();
                    foreach (int loop in new FaceHoleLoopIter(edMesh, hole)) {
                        EdLoopHelper loopHelper = new EdLoopHelper(edMesh, loop);
                        Vector2 planarCoord = faceHelper.Plane.ToPlaneCoord(loopHelper.VertexPos);

                        holeLoopPoints.Add(new PolygonPoint(planarCoord.x, planarCoord.y, loop));
                    }

                    polygon.AddHole(new Polygon(holeLoopPoints));
                }

                // Triangles with any point whose id is -1 do not map to a loop and are dropped in
                // both passes; the first pass only counts the rest to size the array.
                if (P2T.Triangulate(polygon) == true) {
                    int numTriangle = 0;
                    foreach (DelaunayTriangle it in polygon.Triangles) {
                        if (it.Points[0].id == -1 || it.Points[1].id == -1 || it.Points[2].id == -1) {
                        }
                        else {
                            ++numTriangle;
                        }
                    }

                    // nGonTriangles is still null here, so this always allocates exactly
                    // numTriangle * 3 entries.
                    if (nGonTriangles == null || nGonTriangles.Length != numTriangle * 3) {
                        nGonTriangles = new int[numTriangle * 3];
                    }

                    int iter = 0;
                    foreach (DelaunayTriangle triangle in polygon.Triangles) {
                        if (triangle.Points[0].id == -1 || triangle.Points[1].id == -1 || triangle.Points[2].id == -1) {
                        }
                        else {
                            nGonTriangles[iter * 3] = triangle.Points[0].id;
                            nGonTriangles[iter * 3 + 1] = triangle.Points[1].id;
                            nGonTriangles[iter * 3 + 2] = triangle.Points[2].id;
                            ++iter;
                        }
                    }
                } else {
                    // When Poly2Tri fails, the outer loop is fanned as if it were convex, and the
                    // holes are not cut out.
                    nGonTriangles = new int[(faceLoop.Count - 2) * 3];
                    for (int ii = 0; ii < faceLoop.Count - 2; ++ii) {
                        nGonTriangles[ii * 3] = faceLoop[0];
                        nGonTriangles[ii * 3 + 1] = faceLoop[ii + 1];
                        nGonTriangles[ii * 3 + 2] = faceLoop[ii + 2];
                    }
                }
            }
        }
        /// <summary>
        /// Pairwise test of the window's vertex positions with Comparer.IsEquivalent, quadratic in
        /// loopCount.
        /// </summary>
        static bool HasDuplicatedPositions(EdMesh edMesh, int[] loopIDs, int offset, int loopCount) {
            for (int cc = 0; cc < loopCount - 1; ++cc) {
                Vector3 pos0 = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + cc]));
                for (int tt = cc + 1; tt < loopCount; ++tt) {
                    if (Comparer.IsEquivalent(pos0, edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + tt])))) {
                        return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Same test by vertex over the face's vertices; the ID check stops a vertex from matching
        /// itself, so only two distinct vertices at one position report true.
        /// </summary>
        static bool HasDuplicatedPositions(EdMesh edMesh, int faceID) {
            foreach (int cc in EdMeshIter.FaceVertex(edMesh, faceID)) {
                foreach (int tt in EdMeshIter.FaceVertex(edMesh, faceID)) {
                    if (cc != tt && Comparer.IsEquivalent(edMesh.VertexPool.GetPos(cc), edMesh.VertexPool.GetPos(tt))) {
                        return true;
                    }
                }
            }

            return false;
        }
        public static bool HasHoles(EdMesh edMesh, int faceID) {
            int entry = edMesh.FacePool.GetEntryHoleID(faceID);
            // A hole counts only if the entry ID is inside the pool's array range and alive, so a
            // stale entry ID reads as no holes.
            return entry == -1 ? false : (edMesh.FaceHolePool.GetArrayLastIndex() >= entry) && edMesh.FaceHolePool.IsAlive(entry);
        }
        /// <summary>
        /// True means split along diagonal 0-2. Each cross product is the corner normal at one
        /// vertex (cross1 at 0, cross2 at 1, cross3 at 2, cross4 at 3). If corners 1 and 3 turn
        /// opposite ways, one of them is reflex and the 1-3 diagonal is chosen. If corners 0 and 2
        /// disagree as well, the shorter diagonal wins.
        /// </summary>
        static bool GetQuadTriangluateType(EdMesh edMesh, int[] loopIDs, int offset) {
            Vector3 v3L0 = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + 0]));
            Vector3 v3L1 = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + 1]));
            Vector3 v3L2 = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + 2]));
            Vector3 v3L3 = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopIDs[offset + 3]));

            Vector3 v3Edge1 = v3L1 - v3L0;
            Vector3 v3Edge2 = v3L2 - v3L1;
            Vector3 v3Edge3 = v3L3 - v3L2;
            Vector3 v3Edge4 = v3L0 - v3L3;

            Vector3 v3Cross1 = Vector3.Cross(v3Edge1, -v3Edge4);
            Vector3 v3Cross2 = Vector3.Cross(v3Edge2, -v3Edge1);
            Vector3 v3Cross3 = Vector3.Cross(v3Edge3, -v3Edge2);
            Vector3 v3Cross4 = Vector3.Cross(v3Edge4, -v3Edge3);

            if (Vector3.Dot(v3Cross2, v3Cross4) < 0f) {
                if (Vector3.Dot(v3Cross1, v3Cross3) < 0f) {
                    if ((v3L0 - v3L2).sqrMagnitude < (v3L1 - v3L3).sqrMagnitude) {
                        return true;
                    } else {
                        return false;
                    }
                } else {
                    return false;
                }
            } else {
                return true;
            }
        }
        /// <summary>
        /// Corners are visited in array order, with neighbours taken from the loop ring's prev and
        /// next links, and each corner normal must point the same way as the last non-degenerate
        /// one, seeded from the last loop's corner. Collinear corners give a zero cross and are
        /// skipped without replacing the reference. A flip at the first corner is tolerated when
        /// there are at most four loops.
        /// </summary>
        static bool IsConvexHull(EdMesh edMesh, int[] loopIDs, int offset, int loopCount) {
            int lastLoopID = loopIDs[offset + (loopCount - 1)];
            Vector3 v3LastLoopPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(lastLoopID));
            Vector3 v3PrevLoopPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(edMesh.LoopPool.GetLoopPrevID(lastLoopID)));
            Vector3 v3NextLoopPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(edMesh.LoopPool.GetLoopNextID(lastLoopID)));
            Vector3 v3Prev = v3PrevLoopPos - v3LastLoopPos;
            Vector3 v3Next = v3NextLoopPos - v3LastLoopPos;
            Vector3 v3FirstCross = Vector3.Cross(v3Prev, v3Next);

            for (int ii = 0; ii < loopCount; ++ii) {
                int loopID = loopIDs[offset + ii];

                Vector3 v3LoopPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(loopID));
                Vector3 v3LoopPrevPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(edMesh.LoopPool.GetLoopPrevID(loopID)));
                Vector3 v3LoopNextPos = edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(edMesh.LoopPool.GetLoopNextID(loopID)));

                Vector3 v3Prev2 = v3LoopPrevPos - v3LoopPos;
                Vector3 v3Next2 = v3LoopNextPos - v3LoopPos;
                Vector3 v3Cross2 = Vector3.Cross(v3Prev2, v3Next2);
                if (Comparer.IsEquivalent(v3Cross2, Vector3.zero)) {
                    continue;
                }

                float fDot = Vector3.Dot(v3FirstCross, v3Cross2);
                if (fDot < 0f) {
                    if (ii == 0 && loopCount <= 4) {
                        // do nothing
                    } else {
                        return false;
                    }
                }

                v3FirstCross = v3Cross2;
            }

            return true;
        }
        /// <summary>
        /// Inverse of EncodeRGBA on the RGB bytes, with alpha ignored: on little-endian r=1, g=2,
        /// b=3 gives 0x010203; the big-endian branch places the bytes one byte higher.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int DecodeRGBA(Color32 color) {
            int r = color.r;
            int g = color.g;
            int b = color.b;
            if (BitConverter.IsLittleEndian) {
                return r << 16 | g << 8 | b;
            } else {
                return r << 24 | g << 16 | b << 8;
            }
        }
        /// <summary>
        /// On little-endian this reverses the low three bytes, so 0x010203 becomes 0x030201; the
        /// input's top byte is always discarded.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static int DecodeUInt(int uintIndex) {
            int iRedVaule = (uintIndex & 0xFF0000) >> 16;
            int iGreenValue = (uintIndex & 0xFF00) >> 8;
            int iBlueValue = (uintIndex & 0xFF);
            if (BitConverter.IsLittleEndian) {
                return iBlueValue << 16 | iGreenValue << 8 | iRedVaule;
            } else {
                return iBlueValue << 24 | iGreenValue << 16 | iRedVaule << 8;
            }
        }
        /// <summary>
        /// Spreads the low 24 bits into r, g and b with opaque alpha on little-endian (0x010203
        /// gives r=1, g=2, b=3), dropping higher bits; the big-endian branch takes the top three
        /// bytes instead.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Color32 EncodeRGBA(uint index) {
            if (BitConverter.IsLittleEndian) {
                return new Color32((byte)(index >> 16 & 0xff), (byte)(index >> 8 & 0xff), (byte)(index & 0xff), 255);
            } else {
                return new Color32((byte)(index >> 24 & 0xff), (byte)(index >> 16 & 0xff), (byte)(index >> 8 & 0xff), 255);
            }
        }
    }
}
