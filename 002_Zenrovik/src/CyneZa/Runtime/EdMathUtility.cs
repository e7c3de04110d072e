/*
 * Collects geometry helpers for the mesh editor. These cover tolerance constants, tolerant
 * comparisons of floats, vectors, planes and edge positions, and grid snapping. They also cover
 * ray-triangle and closest-point queries, a quadratic solver, barycentric coordinates, and 2D
 * point-in-triangle and line tests. Comparer and the public MathUtility methods are static and
 * hold no state, and they take their thresholds from MathDecl. Line2D is the stateful type: Set
 * stores the segment ends and derives a unit normal and offset so that dot(normal, p) + distance
 * is zero on the line. CalcDistance, Intersect and Ray2DIntersect all work from that pair.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Zenrovik.CyneZa.Runtime
{
    public class MathDecl
    {
        public const float OneMinusEpsilon    = 0.99999f;
        public const float OnePlusEpsilon     = 1.00001f;
        public const float Epsilon            = 0.00001f;
        public const double doubleEpsilon     = 0.000001;
        public const float m_Epsilon          = 0.001f;
        public const float m_OneCentiEpsilon  = 0.01f;
        /// <summary>
        /// About 0.00111; as a tolerance on the dot product of unit vectors, it accepts angles up
        /// to roughly 2.7 degrees.
        /// </summary>
        public const float AngleEpsilon       = 0.04f / 36.0f;
        public const float uvEpsilon          = 0.0001f;

        public const float LineToleranceScreenDist = 1.2f;
        public const float ToleranceScreenDist     = 10.0f;

        public const float BoneAABBRatio = 0.5f;

    }

    public class Comparer
    {
        /// <summary>
        /// Planes match only when normals and distances both agree within Epsilon, so the same
        /// plane with a flipped normal and negated distance counts as different.
        /// </summary>
        public static bool IsEquivalent(PlaneEx plane0, PlaneEx plane1)
        {
            return IsEquivalent(plane0.Normal, plane1.Normal) && IsEquivalent(plane0.Distance, plane1.Distance);
        }

        public static bool IsEquivalent(Vector3 v0, Vector3 v1)
        {
            return IsEquivalent(v0, v1, MathDecl.Epsilon);
        }

        // a and b are normalized vector
        public static bool IsEquivalentVector(Vector3 v0, Vector3 v1)
        {
            // Unity's == already allows a tiny difference; this check catches two zero vectors,
            // whose dot product of 0 would fail the test below.
            if (v0 == v1)
            {
                // ZERO VECTOR
                // same value
                return true;
            }

            // For unit vectors the dot product is the cosine of the angle between them, so the
            // test passes when that angle is small.
            return IsEquivalent(Vector3.Dot(v0, v1), 1.0f, MathDecl.AngleEpsilon);
        }

        /// <summary>
        /// This is a per-axis check, so the allowed gap is a box of half-width kEpsilon, not a
        /// sphere; a gap of exactly kEpsilon fails.
        /// </summary>
        public static bool IsEquivalent(Vector3 v0, Vector3 v1, float kEpsilon)
        {
            return (Mathf.Abs(v0.x - v1.x) < kEpsilon) && (Mathf.Abs(v0.y - v1.y) < kEpsilon) && (Mathf.Abs(v0.z - v1.z) < kEpsilon);
        }

        public static bool IsEquivalent(Vector2 v0, Vector2 v1)
        {
            return (Mathf.Abs(v0.x - v1.x) < MathDecl.Epsilon) && (Mathf.Abs(v0.y - v1.y) < MathDecl.Epsilon);
        }

        public static bool IsEquivalent(float v0, float v1)
        {
            return IsEquivalent(v0, v1, MathDecl.Epsilon);
        }

        public static bool IsEquivalent(float v0, float v1, float epsilon)
        {
            return (Mathf.Abs(v0 - v1) < epsilon);
        }

        /// <summary>
        /// Compares the endpoint positions of the two loops' edges in either order, so edges that
        /// coincide in space match even when they are distinct elements or run opposite ways.
        /// </summary>
        public static bool DoLoopsHaveEquivalentEdge(EdMesh edMesh, int loopID1, int loopID2)
        {
            EdEdgeHelper edge1       = new EdEdgeHelper(edMesh, edMesh.LoopPool.GetEdgeID(loopID1));
            EdEdgeHelper edge2       = new EdEdgeHelper(edMesh, edMesh.LoopPool.GetEdgeID(loopID2));

            Vector3 vtx1Pos0 = edMesh.VertexPool.GetPos(edge1.V0ID);
            Vector3 vtx1Pos1 = edMesh.VertexPool.GetPos(edge1.V1ID);
            Vector3 vtx2Pos0 = edMesh.VertexPool.GetPos(edge2.V0ID);
            Vector3 vtx2Pos1 = edMesh.VertexPool.GetPos(edge2.V1ID);

            return (Comparer.IsEquivalent(vtx1Pos0, vtx2Pos0) && Comparer.IsEquivalent(vtx1Pos1, vtx2Pos1)) ||
                   (Comparer.IsEquivalent(vtx1Pos0, vtx2Pos1) && Comparer.IsEquivalent(vtx1Pos1, vtx2Pos0));
        }
    }

    public class MathUtility
    {
        public static Vector2 GetSnapPixel(Vector2 pos, Vector2 snapSize, bool centerPixel)
        {
            // スナップ単位が 0なら、入力値をそのまま返す
            if (snapSize == Vector2.zero)
            {
                return pos;
            }
            
            // Example: pos (7, 3) with snap (4, 4) rounds to (8, 4), and with centerPixel it
            // becomes (10, 6). Mathf.Round sends exact halves to the even multiple.
            pos.x = Mathf.Round(pos.x / snapSize.x) * snapSize.x;
            pos.y = Mathf.Round(pos.y / snapSize.y) * snapSize.y;

            if (centerPixel)
            {
                pos.x += snapSize.x * 0.5f;
                pos.y += snapSize.y * 0.5f;
            }

            return pos;
        }

        public static Vector2 GetSnapPos(Vector2 pos, float snapSize)
        {
            // スナップ単位が 0なら、入力値をそのまま返す
            if (snapSize == 0)
            {
                return pos;
            }

            // Uses the same grid size on both axes, with no centre offset.
            pos.x = Mathf.Round(pos.x / snapSize) * snapSize;
            pos.y = Mathf.Round(pos.y / snapSize) * snapSize;

            return pos;
        }
            
        // 三角形とレイの衝突判定を行う
        public static bool Rayhit(Ray ray, Vector3 triangleV0, Vector3 triangleV1, Vector3 triangleV2, out float dist)
        {
            Vector3 edge1, edge2;
            Vector3 tvec, pvec, qvec;

            edge1 = triangleV1 - triangleV0;
            edge2 = triangleV2 - triangleV0;
            // Möller-Trumbore: det is the scalar triple product of direction, edge1 and edge2, and
            // its inverse scales the later terms into barycentric weights.
            pvec = Vector3.Cross(ray.direction, edge2);
            var det = Vector3.Dot(edge1, pvec);

            dist = 0.0f;

            // A det within Epsilon of zero means the ray runs parallel to the triangle's plane.
            if (Comparer.IsEquivalent(det, 0.0f))
            {
                return false;
            }

            float invDet = 1.0f / det;

            // check if the ray can cross the triangle's surface or not.
            tvec = ray.origin - triangleV0;
            var s = Vector3.Dot(tvec, pvec) * invDet;
            // s is the weight on edge1; the Epsilon slack lets hits on the edges and corners
            // count.
            if (s < -MathDecl.Epsilon || s > MathDecl.OnePlusEpsilon)
            {
                return false;
            }

            qvec = Vector3.Cross(tvec, edge1);
            var t = Vector3.Dot(ray.direction, qvec) * invDet;
            // t is the weight on edge2, and an s + t above one puts the point past the far edge.
            if (t < -MathDecl.Epsilon || s + t > MathDecl.OnePlusEpsilon)
            {
                return false;
            }

            // dist is the hit's parameter along the ray in units of ray.direction; it is only
            // written on a hit and stays 0 on every miss.
            dist = Vector3.Dot(edge2, qvec) * invDet;

            return true;
        }

        // 点から線分へのもっとも近い点を求める
        public static bool FindClosestPosOnEdge(Vector3 pos, Vector3 edgeP0, Vector3 edgeP1, out Vector3 outClosestPos, out bool outBetweenEdge)
        {
            outBetweenEdge = false;
            outClosestPos  = new Vector3(0.0f, 0.0f, 0.0f);

            Vector3 edgeDir  = (edgeP1 - edgeP0);
            // Squared length, so the projection below needs no square root.
            float   edgeDist = (edgeDir.x * edgeDir.x) + (edgeDir.y * edgeDir.y) + (edgeDir.z * edgeDir.z);
            if (edgeDist == 0)
            {
                // no edge
                return false;
            }

            Vector3 toPosDir = pos - edgeP0;
            // Projects pos onto the infinite line through the edge.
            outClosestPos    = Vector3.Dot(toPosDir, edgeDir) / edgeDist * edgeDir + edgeP0;

            // search closest pos
            {
                outBetweenEdge = true;

                // Each axis is checked against the edge's range on that axis with Epsilon slack.
                // The first axis that falls outside snaps the result to the nearer endpoint and
                // stops the loop. Example: edge (0,0,0)-(2,0,0) and pos (3,1,0) project to
                // (3,0,0), which passes edgeP1 on x and becomes (2,0,0) with outBetweenEdge false.
                for (int i = 0; i < 3; ++i)
                {
                    if (edgeP0[i] < edgeP1[i])
                    {
                        if ((outClosestPos[i] < edgeP0[i] - MathDecl.Epsilon) || (outClosestPos[i] > edgeP1[i] + MathDecl.Epsilon))
                        {
                            // find closest pos
                            if (outClosestPos[i] < edgeP0[i])
                            {
                                outClosestPos = edgeP0;
                            }
                            else if (outClosestPos[i] > edgeP1[i])
                            {
                                outClosestPos = edgeP1;
                            }

                            outBetweenEdge = false;
                            break;
                        }
                    }
                    else
                    {
                        if ((outClosestPos[i] < edgeP1[i] - MathDecl.Epsilon) || (outClosestPos[i] > edgeP0[i] + MathDecl.Epsilon))
                        {
                            // find closest pos
                            if (outClosestPos[i] < edgeP1[i])
                            {
                                outClosestPos = edgeP1;
                            }
                            else if (outClosestPos[i] > edgeP0[i])
                            {
                                outClosestPos = edgeP0;
                            }

                            outBetweenEdge = false;
                            break;
                        }
                    }
                }
            }

            // true means outClosestPos is valid; only a zero-length edge returns false.
            return true;
        }

        // 指定点からもっとも近い三角形上の点を求める。
        public static Vector3 FindClosestPosOnTriangle(Vector3 pos, Vector3 tri0, Vector3 tri1, Vector3 tri2)
        {
            Vector3 posV0    = pos - tri0;
            Vector3 tri0Tori1 = tri1 - tri0;
            Vector3 tri0Tori2 = tri2 - tri0;

            // These are the terms of the squared distance from pos to tri0 + s*e0 + t*e1, where e0
            // and e1 are the two edges leaving tri0.
            float d1 = Vector3.Dot(tri0Tori1, tri0Tori1);
            float d2 = Vector3.Dot(tri0Tori1, tri0Tori2);
            float d3 = Vector3.Dot(tri0Tori2, tri0Tori2);
            float d4 = -Vector3.Dot(posV0, tri0Tori1);
            float d5 = -Vector3.Dot(posV0, tri0Tori2);

            // denom is |e0|²|e1|² - (e0·e1)², zero only for a degenerate triangle. s and t stay
            // scaled by it until region 1, so the sign tests and s + t <= denom work without
            // dividing.
            float denom = d1 * d3 - d2 * d2;

            float s = d2 * d5 - d3 * d4;
            float t = d2 * d4 - d1 * d5;

            // s + t <= denom is the side of the far edge that holds the triangle; s < 0 and t < 0
            // lie beyond the two edges from tri0.
            if ((s + t) <= denom)
            {
                if (s < 0)
                {
                    // Beyond both edges from tri0, the nearest point lies on edge e0 when pos
                    // leans along it (d4 < 0), otherwise on edge e1, with the parameter clamped to
                    // 0..1.
                    if (t < 0)
                    {
                        // region 2
                        if (d4 < 0)
                        {
                            t = 0.0f;
                            if (-d4 >= d1)
                            {
                                s = 1.0f;
                            }
                            else
                            {
                                s = -d4 / d1;
                            }
                        }
                        else
                        {
                            s = 0.0f;
                            if (d5 >= 0)
                            {
                                t = 0.0f;
                            }
                            else if (-d5 >= d3)
                            {
                                t = 1.0f;
                            }
                            else
                            {
                                t = -d5 / d3;
                            }
                        }
                    }
                    else
                    {
                        // region 3
                        s = 0.0f;
                        if (d5 >= 0.0f)
                            t = 0.0f;
                        else if (-d5 >= d3)
                            t = 1.0f;
                        else
                            t = -d5 / d3;
                    }
                }
                else
                {
                    if (t < 0.0f)
                    {
                        // region 6
                        t = 0.0f;
                        if (d4 >= 0.0f)
                            s = 0.0f;
                        else if (-d4 >= d1)
                            s = 1.0f;
                        else
                            s = -d4 / d1;
                    }
                    else
                    {
                        // region 1
                        float invDet = 1.0f / denom;
                        // Inside the triangle: dividing by denom gives the true coordinates.
                        s *= invDet;
                        t *= invDet;
                    }
                }
            }
            else
            {
                // Beyond the far edge s + t = 1, the minimum lies on that edge or on an adjacent
                // edge, chosen by comparing the gradient terms tmp0 and tmp1.
                if (s < 0.0f)
                {
                    // col 2
                    float tmp0 = d2 + d4;
                    float tmp1 = d3 + d5;
                    if (tmp1 > tmp0)
                    {
                        // min on edge s+t=1
                        var numer = tmp1 - tmp0;
                        // denom2 is |e0 - e1|², the squared length of the far edge, so numer /
                        // denom2 is the position along it, clamped by the branches to 0..1.
                        var denom2 = d1 - 2 * d2 + d3;
                        if (numer >= denom2)
                        {
                            s = 1.0f;
                            t = 0.0f;
                        }
                        else
                        {
                            s = numer / denom2;
                            t = 1.0f - s;
                        }
                    }
                    else
                    {
                        // min on edge s=0
                        s = 0.0f;
                        if (tmp1 <= 0.0f)
                        {
                            t = 1.0f;
                        }
                        else if (d5 >= 0.0f)
                        {
                            t = 0.0f;
                        }
                        else
                        {
                            t = -d5 / d3;
                        }
                    }
                }
                else if (t < 0.0f)
                {
                    // col6
                    float tmp0 = d2 + d5;
                    float tmp1 = d1 + d4;
                    if (tmp1 > tmp0)
                    {
                        // min on edge s+t=1
                        var numer = tmp1 - tmp0;
                        var denom2 = d1 - 2 * d2 + d3;
                        if (numer >= denom2)
                        {
                            t = 1.0f;
                            s = 0.0f;
                        }
                        else
                        {
                            t = numer / denom2;
                            s = 1 - t;
                        }
                    }
                    else
                    {
                        // min on edge t=0
                        t = 0;
                        if (tmp1 <= 0.0f)
                        {
                            s = 1.0f;
                        }
                        else if (d4 >= 0.0f)
                        {
                            s = 0.0f;
                        }
                        else
                        {
                            s = -d4 / d1;
                        }
                    }
                }
                else
                {
                    // col 4
                    var numer = d3 + d5 - d2 - d4;
                    // Between the two far-edge neighbours, the point is projected onto the far
                    // edge and clamped to its ends.
                    if (numer <= 0.0f)
                    {
                        s = 0.0f;
                        t = 1.0f;
                    }
                    else
                    {
                        var denom2 = d1 - 2 * d2 + d3;
                        if (numer >= denom2)
                        {
                            s = 1.0f;
                            t = 0.0f;
                        }
                        else
                        {
                            s = numer / denom2;
                            t = 1.0f - s;
                        }
                    }
                }
            }

            // Builds the final point from the clamped or normalised coordinates.
            return tri0 + s * tri0Tori1 + t * tri0Tori2;
        }

        /// <summary>
        /// Finds the closest points between the infinite lines v1-v2 and v3-v4. It returns 0 for
        /// parallel lines, and 1 when the lines meet, with both outputs at the crossing. For skew
        /// lines it returns 2, with r_i1 on the first line and r_i2 on the second.
        /// </summary>
        private int IntersectLineToLine(Vector3 v1, Vector3 v2, Vector3 v3, Vector3 v4, ref Vector3 r_i1, ref Vector3 r_i2)
        {
            Vector3 s, d, dv1v3, e;
            dv1v3 = v3 - v1;
            s = v2 - v1;
            d = v4 - v3;

            Vector3 n = Vector3.Cross(s, d);

            float dotdn = Vector3.Dot(dv1v3, n);

            float nn = Vector3.Dot(n, n);

            if (nn == 0)
            {
                return 0;
            }


            // 2つの線分が交点を持つ場合
            if (Mathf.Abs(dotdn) <= float.Epsilon)
            {
                // float.Epsilon is the smallest positive float, so this branch is taken
                // essentially only when the offset between the lines has no component along their
                // common normal.
                e = Vector3.Cross(dv1v3, d);
                // Scales s by the parameter of the crossing along the first line, using the
                // cross-product form for two coplanar lines.
                s *= Vector3.Dot(e, n) / nn;

                r_i2 = r_i1 = v1 + s;

                return 1;
            }

            Vector3 e1, v5, v6, v7;
            v5 = v1 - v3;
            e1 = Vector3.Cross(s, d);

            // Shifts the second line along the common normal into the plane of the first so the
            // coplanar formula applies; v5 is that shift.
            v5 = Vector3.Project(v5, e1);
            v6 = v3 + v5;
            v7 = v4 + v5;

            dv1v3 = v6 - v1;
            s = v2 - v1;
            d = v7 - v6;

            n = Vector3.Cross(s, d);
            e = Vector3.Cross(dv1v3, d);
            s *= Vector3.Dot(e, n) / Vector3.Dot(n, n);

            r_i1 = v1 + s;
            // Undoing the shift moves the crossing back onto the original second line.
            r_i2 = r_i1 - v5;

            return 2;
        }

        // 2次方程式の解を求める
        public static List<float> SolveQuadraticEquation(float a, float b, float c)
        {
            // A zero a is not a quadratic and returns null, as does a negative discriminant, so
            // callers must check for null.
            if (a == 0)
            {
                return null;
            }

            float check = b * b - 4 * a * c;
            if (check < 0)
            {
                // error
                return null;
            }

            List<float> result = new List<float>();

            // An exactly zero discriminant yields one root; otherwise two are returned, the
            // minus-root first. Example: a 1, b -3, c 2 gives discriminant 1 and roots [1, 2].
            if (check == 0)
            {
                result.Add(-b / (2 * a));
            }
            else
            {
                result.Add((-b - Mathf.Sqrt(check)) / (2 * a));
                result.Add((-b + Mathf.Sqrt(check)) / (2 * a));
            }

            return result;
        }

        public static Vector3 GetBarycentricCoords(Vector3 position, Vector3[] trianglePosition)
        {
            Vector3 baryCoords = Vector3.zero;

            // Works in double precision through Vector3d.
            Vector3d pos = new Vector3d(position);
            Vector3d p1  = new Vector3d(trianglePosition[0]);
            Vector3d p2  = new Vector3d(trianglePosition[1]);
            Vector3d p3  = new Vector3d(trianglePosition[2]);

            Vector3d a = p1 - pos;
            Vector3d b = p2 - pos;
            Vector3d c = p3 - pos;

            // planeA is twice the triangle's area vector, and planeB, planeC and planeD are the
            // same for the sub-triangles facing p1, p2 and p3, so each weight is an area ratio.
            // Example: a position at p1 makes a zero, so planeC and planeD vanish and planeB
            // equals planeA, giving (1, 0, 0).
            Vector3d planeA = Vector3d.Cross(p1 - p2, p1 - p3);
            Vector3d planeB = Vector3d.Cross(b, c);
            Vector3d planeC = Vector3d.Cross(c, a);
            Vector3d planeD = Vector3d.Cross(a, b);

            double total = planeA.magnitude;

            // Each magnitude ratio takes the sign of Math.Sign applied to its product with planeA,
            // so the weights are not limited to positive values.
            baryCoords.x = (float)(planeB.magnitude / total * Math.Sign(planeB * planeA));
            baryCoords.y = (float)(planeC.magnitude / total * Math.Sign(planeC * planeA));
            baryCoords.z = (float)(planeD.magnitude / total * Math.Sign(planeD * planeA));

            return baryCoords;

        }

        // p1,p2,p3分の外積の符号を返す
        public static float sign(Vector2 p1, Vector2 p2, Vector2 p3)
        {
            // Twice the signed area of the triangle p1 p2 p3: positive when the points run
            // counterclockwise, zero when they are collinear.
            return (p1.x - p3.x) * (p2.y - p3.y) - (p2.x - p3.x) * (p1.y - p3.y);
        }

        // 2D平面上で指定の点が三角形内に存在するかを判定
        public static bool IsPointInTriangle2D(Vector2 position, Vector2 triangleV0, Vector2 triangleV2, Vector2 triangleV3)
        {
            // https://teratail.com/questions/171616　より
            float d1 = sign(position, triangleV0, triangleV2);
            float d2 = sign(position, triangleV2, triangleV3);
            float d3 = sign(position, triangleV3, triangleV0);

            // The point counts as inside, or on the boundary, when the three signs never disagree;
            // zeros are allowed, and either winding of the triangle works.
            bool has_neg = (d1 < 0) || (d2 < 0) || (d3 < 0);
            bool has_pos = (d1 > 0) || (d2 > 0) || (d3 > 0);

            return !(has_neg && has_pos);
        }
    }

    public class Line2D
    {
        private Vector2 lineV0;
        private Vector2 lineV1;
        private Vector2 direction;
        private Vector2 normal;
        private float distance;

        public Vector2 Normal
        {
            get { return normal; }
            set { normal = value; }
        }

        public float Distance
        {
            get { return distance; }
            set { distance = value; }
        }

        public Vector2 LineV0  { get { return lineV0; } }
        public Vector2 LineV1  { get { return lineV1; } }

        public Line2D(Vector2 v0, Vector2 v1)
        {
            Set(ref v0, ref v1);
        }

        public void Set(ref Vector2 v0, ref Vector2 v1)
        {
            lineV0 = v0;
            lineV1 = v1;

            direction = lineV1 - lineV0;
            // The unit normal is the direction turned a quarter clockwise; a zero-length segment
            // gives a zero normal, since Unity's normalized returns zero for such vectors.
            normal = new Vector2(direction.y, -direction.x).normalized;
            // distance is chosen so that CalcDistance(lineV0) is zero.
            distance = -Vector2.Dot(normal, lineV0);
        }

        // 2D平面の直線からpos までの距離を取得する
        public float CalcDistance(Vector2 pos)
        {
            // Signed distance, positive on the side the normal points to.
            return Vector2.Dot(pos, normal) + distance;
        }


        public bool Intersect(Line2D line, out Vector2 intersection)
        {
            intersection = default(Vector2);

            // Cramer's rule on the two line equations; b and d are the same determinant with
            // opposite signs, so both tests reject the same nearly parallel pairs. The result is
            // the crossing of the infinite lines, with the endpoints ignored.
            var a = -line.normal.x * distance + normal.x * line.distance;
            var b = line.normal.x * normal.y - normal.x * line.normal.y;

            var c = -line.normal.y * distance + normal.y * line.distance;
            var d = line.normal.y * normal.x - normal.y * line.normal.x;

            if (Mathf.Abs(b) < MathDecl.Epsilon || Mathf.Abs(d) < MathDecl.Epsilon)
            {
                return false;
            }

            intersection.x = c / d;
            intersection.y = a / b;

            return true;
        }

        public bool Ray2DIntersect(Ray2D ray, out Vector2 intersection, out float intersectDistance)
        {
            intersection = Vector2.zero;
            intersectDistance = 0.0f;

            // 分離軸が直交したら、平面の向きとレイの方向が直交状態になってしまうため
            // 交差しないと判定する
            var dotValue = Vector2.Dot(normal, ray.direction);
            // dotValue is also the divisor for the hit distance, so near-zero values are rejected
            // before dividing.
            if (Mathf.Abs(dotValue) < MathDecl.Epsilon)
            {
                return false;
            }

            // レイと平面が交わる距離を求める
            // Dot値が 1.0f (Unit Vector)であれば、-Distanceに等しくなる
            intersectDistance = -(Vector2.Dot(normal, ray.origin) + distance) / dotValue;

            // 距離がー値 = origin の裏側にあるので、交差しない。
            if (intersectDistance < 0.0f)
            {
                return false;
            }

            // レイが平面と交差した距離を入力ベクトルに射影する
            intersection = ray.origin + intersectDistance * ray.direction;

            // v0 - v1 で形成される始点と終点の中にrayが射影したposがあるかどうかを判定
            // (pos - lineV0).(v1 - v0) / |v1-v0|^2 が 0-1 範囲内ならば、sが線分上に存在すると
            // 判定できる。
            var dotResult = Vector2.Dot(intersection - lineV0, direction) / Vector2.Dot(direction, direction);

            // sが　0以上1以下の値を取っていない--> 線分上に存在しない。
            if (dotResult < 0.0f || dotResult > 1.0f)
            {
                // Example: segment (0,0)-(2,0) with a hit at (3,0) gives 6 / 4 = 1.5, outside the
                // segment.
                return false;
            }

            return true;
        }
    }

}
