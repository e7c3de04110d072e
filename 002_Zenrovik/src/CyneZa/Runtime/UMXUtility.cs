/*
 * Static helpers for picking and measuring parts of an EdMesh, plus a few UV and text tasks.
 * Picking works in the mesh's local space: ToLocalRay maps a world ray through
 * CyneZaEditableMeshUtility.GetCurrentLocalTM. The Find* and RayhitToFace* methods then loop over
 * vertices, edges, faces and live face holes, call the per-element tests and keep the best
 * candidate, returning -1 when none qualifies. Other groups build texture coordinates from a box
 * projection chosen by the face normal, transform UVs by face parameters, splice id loops
 * together, and compare bone names word by word to spot left/right mirror pairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MessagePack;
using UnityEngine;
using UnityEngine.Rendering;
using Debug = UnityEngine.Debug;
using Object = UnityEngine.Object;

namespace Zenrovik.CyneZa.Runtime
{
    public class UMXUtility
    {
        /// <summary>
        /// Starting pick threshold for RayhitToFaceEdges, in the same screen-scaled units as
        /// RayhitToEdgeSegment's outDistance; an edge scoring this much or more is never picked.
        /// </summary>
        public const float EdgePickingRange = 50;

        /// <summary>
        /// Reads the list cyclically from newStartIndex into a new list and leaves the input
        /// unchanged; it returns null for an empty list or a start outside 0..Count-1. Without
        /// clipping, [a,b,c,d] from 2 gives [c,d,a,b]. With clipping, from 2 the copy skips c at
        /// the start and b at the end, giving [d,a].
        /// </summary>
        public static List<T> RotateList<T>(List<T> list, int newStartIndex, bool clipStartAndEnd)
        {
            var listCount = list.Count;
            if (listCount == 0 || newStartIndex < 0 || newStartIndex >= listCount)
                return null;

            int firstIndex = 0;
            int secondCount = newStartIndex;
            int firstCount = listCount - newStartIndex;

            if (clipStartAndEnd)
            {
                // With clipping, the start element itself is skipped, so copying begins one past
                // it.
                newStartIndex++;
                if (newStartIndex >= listCount)
                {
                    // The start was the last index, so nothing follows it and only the middle
                    // list[1..Count-2] is copied; [a,b,c,d] from 3 gives [b,c].
                    secondCount = newStartIndex - 2;
                    firstIndex = 1;
                    firstCount = 0;
                }
                else
                {
                    // Both ranges shrink by one: the first because copying starts one later, the
                    // second so that it stops before the element just ahead of the start.
                    firstCount--;
                    secondCount--;
                }
            }
            var tmpList = new List<T>();
            // Counts of zero or below are skipped, so GetRange only ever receives a positive
            // count.
            if (firstCount > 0)
                tmpList.AddRange(list.GetRange(newStartIndex, firstCount));
            if (secondCount > 0)
                tmpList.AddRange(list.GetRange(firstIndex, secondCount));
            return tmpList;
        }

        // 입력된 id중 addedVertexIds의 id가 포함되면서 연속적인 id가 있는지 검사하고, 있다면 합쳐준다.
        public static bool AddedCheckAndMerge(List<int> vertexIDs, List<int> uvIDs, List<int> addedVertexIDs,
            List<int> addedUVIDs)
        {
            // Finds the first two ids of addedVertexIDs, taken in that list's order, that also
            // occur in vertexIDs. The loop stops as soon as the second one is found.
            int add0 = -1;
            int add1 = -1;
            bool hasAdd0 = false;
            bool hasAdd1 = false;
            for (int i = 0; i < addedVertexIDs.Count; i++)
            {
                if (hasAdd0 && hasAdd1)
                    break;

                int id = addedVertexIDs[i];
                if (!vertexIDs.Contains(id))
                    continue;

                if (!hasAdd0)
                {
                    add0 = id;
                    hasAdd0 = true;
                }
                else if (!hasAdd1)
                {
                    add1 = id;
                    hasAdd1 = true;
                    break;
                }
            }
            // Returns true whenever two shared ids exist, even when they are not neighbours in
            // addedVertexIDs and nothing gets inserted. On false, both lists stay unchanged.
            if (hasAdd0 && hasAdd1)
            {
                int add0idx = addedVertexIDs.IndexOf(add0);
                int add1idx = addedVertexIDs.IndexOf(add1);
                int id0idx = vertexIDs.IndexOf(add0);
                int id1idx = vertexIDs.IndexOf(add1);
                // Neighbours means consecutive indices, or the first and last index of the closed
                // loop addedVertexIDs. Example: vertexIDs [1,2,3,4] and added [2,3,7,8] share 2
                // and 3 at indices 0 and 1. RotateList(added,1,true) gives [7,8]; 3 directly
                // follows 2, so the insert goes at index 2 and vertexIDs becomes [1,2,7,8,3,4].
                if (add1idx - add0idx == 1 || (add0idx == 0 && add1idx == addedVertexIDs.Count - 1))
                {
                    //  add0과 add1이 인접한 경우
                    var newVertexList = RotateList(addedVertexIDs, add1idx, true);
                    // If add1 directly follows add0 in vertexIDs, the new ids go between them;
                    // otherwise they are inserted in front of add0.
                    int listidx = id1idx - id0idx == 1 ? id0idx + 1 : id0idx;

                    vertexIDs.InsertRange(listidx, newVertexList);
                    // UV ids are rotated and inserted at the same spot only when the added UV list
                    // matches the added vertex list in length, which keeps the index pairs
                    // aligned.
                    if (addedUVIDs.Count == addedVertexIDs.Count)
                    {
                        var newUVList = RotateList(addedUVIDs, add1idx, true);
                        uvIDs.InsertRange(listidx, newUVList);
                    }
                }
                // After this, uvIDs either matches vertexIDs in length or is empty; that includes
                // the case where the UV insert above was skipped.
                if (uvIDs.Count != vertexIDs.Count)
                    uvIDs.Clear();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Puts a space on both sides of each value, so [1,2] gives ' 1  2 '. An empty sequence
        /// gives an empty string.
        /// </summary>
        public static string GetElemString(IEnumerable<int> elems)
        {
            var ret = string.Empty;

            foreach (var e in elems)
            {
                ret += string.Format(" {0} ", e);
            }

            return ret;
        }

        /// <summary>
        /// Keeps only values whose position in the enumeration lies in start..end inclusive; the
        /// whole sequence is still walked.
        /// </summary>
        public static string GetElemString(IEnumerable<int> elems, int start, int end)
        {
            var ret = string.Empty;

            int idx = 0;
            foreach (var e in elems)
            {
                if (start <= idx && idx <= end)
                    ret += string.Format(" {0} ", e);
                idx++;
            }
            return ret;
        }

        /// <summary>
        /// Writes each pair as ' (key/value)' in the dictionary's enumeration order.
        /// </summary>
        public static string GetElemString(Dictionary<int, int> elems)
        {
            var ret = string.Empty;

            foreach (var e in elems)
            {
                ret += string.Format(" ({0}/{1})", e.Key, e.Value);
            }

            return ret;
        }

        //
        // Static Functions
        //
        public static bool RayhitToVertex(EdMesh edMesh, int vertexID, Ray localRay, Vector3 localCameraPos,
            float screenSize, out float outT)
        {
            EdVertexHelper v = new EdVertexHelper(edMesh, vertexID);

            const float MAX_VERTEX_BASE_SIZE = 20;
            // The test box is an axis-aligned cube around the vertex. Its half-size grows with
            // camera distance and shrinks with screen size, so the pick area on screen stays about
            // the same. Example: distance 10 and screenSize 1000 give 20*10/1000 = 0.2. Distances
            // below 1 count as 1, so vertices very near the camera keep a minimum box.
            float minDist = Mathf.Max(1, Vector3.Distance(v.Pos, localCameraPos));
            float vertexSize = MAX_VERTEX_BASE_SIZE * minDist * (1 / screenSize);
            var newVec = Vector3.one * vertexSize;
            var vertexAabb = new AABB(v.Pos - newVec, v.Pos + newVec);
            return vertexAabb.Rayhit(localRay, out outT);
        }

        public static bool RayhitToEdgeSegment(EdMesh edMesh, int edgeID, Ray ray, out float outDistance, float screenSize, float hitRadius)
        {
            // Finds the point P on the ray line closest to the edge line, projects P onto the edge
            // and clamps it to the segment as P2. The score is the gap P-P2 divided by P2's depth
            // along the ray, times screenSize, a screen-space style distance.
            Vector3 P0 = new EdVertexHelper(edMesh, edMesh.EdgePool.GetV0ID(edgeID)).Pos;
            Vector3 P1 = new EdVertexHelper(edMesh, edMesh.EdgePool.GetV1ID(edgeID)).Pos;
            // AB runs from P1 to P0, so t below is 0 at P1 and 1 at P0.
            Vector3 AB = P0 - P1;
            float AB_dot = Vector3.Dot(AB, AB);

            // VA goes from the ray origin to its foot on the edge line. VB is the ray direction
            // with its part along the edge removed. Their dot ratio gives the ray parameter of
            // closest approach.
            Vector3 VA = P1 + AB * (Vector3.Dot(ray.origin - P1, AB) / AB_dot) - ray.origin;
            Vector3 VB = ray.direction - AB * (Vector3.Dot(ray.direction, AB) / Vector3.Dot(AB, AB));

            Vector3 P = ray.origin + ray.direction * (Vector3.Dot(VA, VB) / Vector3.Dot(VB, VB));
            float t = Vector3.Dot(P - P1, AB) / AB_dot;

            Vector3 P2 = P1 + AB * Mathf.Clamp(t, 0, 1);
            float dot = Vector3.Dot(ray.direction, P2 - ray.origin);
            // Only points in front of the ray origin count. Behind it, outDistance is set to
            // hitRadius and the test fails.
            if (dot > 0)
            {
                float sizeWeight = 1f;
                // Example: screenSize 1000, a gap of 0.01 and a depth of 5 give 2, which is a hit
                // against a hitRadius of 50.
                outDistance = screenSize * Vector3.Distance(P2, P) / dot * sizeWeight;
                if (outDistance < hitRadius)
                    return true;
                return false;
            }
            outDistance = hitRadius;
            return false;
        }

        public static bool RayhitToEdge(EdMesh edMesh, int edgeID, Ray ray, out float outT)
        {
            // Looks up both endpoint positions and uses the distance-scaled cylinder test with its
            // default radius of 0.02.
            EdVertexHelper v0 = new EdVertexHelper(edMesh, edMesh.EdgePool.GetV0ID(edgeID));
            EdVertexHelper v1 = new EdVertexHelper(edMesh, edMesh.EdgePool.GetV1ID(edgeID));

            return RayhitToEdgeAffectCameraDist(v0.Pos, v1.Pos, ray, out outT);
        }

        public static bool RayhitToEdgeAffectCameraDist(Vector3 edgeP0, Vector3 edgeP1, Ray ray, out float outT,
            float hitRadius = 0.02f)
        {
            // 3e10 is left in outT when the quadratic has no solution.
            outT = 3e10f;

            // Rotates space so the edge runs along +Z from edgeP0 at the origin. Rotation keeps
            // lengths, so a root t here is also the parameter along the original ray.
            Quaternion bounToRight = Quaternion.FromToRotation((edgeP1 - edgeP0).normalized, Vector3.forward);

            Vector3 rightO = bounToRight * (ray.origin - edgeP0);
            Vector3 rightDir = bounToRight * ray.direction;

            float rightIx = rightO.x;
            float rightIy = rightO.y;
            float rightDirX = rightDir.x;
            float rightDirY = rightDir.y;

            // The pick radius grows with the distance from the ray origin to the edge midpoint and
            // never drops below hitRadius itself. At distance 50 with 0.02, the radius is 1.0.
            float adjustedHitRadius = Mathf.Max(1f, Vector3.Distance((edgeP0 + edgeP1) / 2.0f, ray.origin)) * hitRadius;

            // Coefficients of |xy of (origin + t*dir)|^2 = r^2, which is the ray against an
            // infinite cylinder around the Z axis.
            var solve = MathUtility.SolveQuadraticEquation(rightDirX * rightDirX + rightDirY * rightDirY,
                2 * (rightIx * rightDirX) + 2 * (rightIy * rightDirY),
                rightIx * rightIx + rightIy * rightIy - adjustedHitRadius * adjustedHitRadius);
            if (solve == null)
                return false;

            outT = solve[0];
            Vector3 hitPoint = rightO + rightDir * outT;
            // The hit counts only if its height along the edge lies within the edge length,
            // extended by the radius at both ends.
            if (hitPoint.z < -adjustedHitRadius || hitPoint.z > Vector3.Distance(edgeP0, edgeP1) + adjustedHitRadius)
                return false;
            return true;
        }

        public static bool RayCylinderIntersection(Vector3 p1, Vector3 p2, Vector3 rayOrigin, Vector3 rayDir,
            float radius, out float distance, out Vector3 hitPoint)
        {
            distance = -1;
            hitPoint = Vector3.zero;

            // Solves |(v + t*rayDir) x d|^2 = radius^2 * |d|^2, the ray against the infinite
            // cylinder around line p1-p2. Dividing both sides by |d|^2 turns the cross product
            // into the distance from the axis.
            Vector3 d = p2 - p1;
            Vector3 v = rayOrigin - p1;
            Vector3 cross1 = Vector3.Cross(rayDir, d);
            Vector3 cross2 = Vector3.Cross(v, d);
            float a = Vector3.Dot(cross1, cross1);
            float b = 2 * Vector3.Dot(cross1, cross2);
            float c = Vector3.Dot(cross2, cross2) - (radius * radius) * Vector3.Dot(d, d);

            float discriminant = (b * b) - (4 * a * c);
            if (discriminant < 0)
                return false;

            float t1 = (-b - Mathf.Sqrt(discriminant)) / (2 * a);
            float t2 = (-b + Mathf.Sqrt(discriminant)) / (2 * a);

            if (t1 < 0 && t2 < 0)
                return false;

            // Takes the smaller root if it is non-negative, else the larger one, which is the exit
            // point when the ray starts inside the cylinder.
            distance = Mathf.Min(t1, t2);
            if (distance < 0)
                distance = Mathf.Max(t1, t2);

            hitPoint = rayOrigin + distance * rayDir;

            // hitDist is the hit's fraction along p1->p2, and only 0..1 counts, so the cylinder
            // has no end caps. hitPoint and distance stay set even when false is returned.
            float hitDist = Vector3.Dot(hitPoint - p1, d) / Vector3.Dot(d, d);
            if (hitDist >= 0 && hitDist <= 1)
                return true;
            return false;
        }

        public static bool RayIntersectsEdge(Vector3 rayOrigin, Vector3 rayDir, Vector3 edgeStart, Vector3 edgeEnd,
            out float distance)
        {
            distance = 0;
            Vector3 edgeVec = edgeEnd - edgeStart;
            // normEdgeRay is perpendicular to both lines. A near-zero length means the lines are
            // parallel and have no single closest point.
            Vector3 normEdgeRay = Vector3.Cross(edgeVec, rayDir);
            float normEdgeRayMagnitude = normEdgeRay.sqrMagnitude;
            if (normEdgeRayMagnitude < Mathf.Epsilon)
                return false;

            var diff = rayOrigin - edgeStart;
            // Closest-approach parameters of the two lines: rayDistance is measured along rayDir
            // from the origin, and edgeDistance is a 0..1 fraction from edgeStart to edgeEnd.
            float rayDistance = Vector3.Dot(Vector3.Cross(diff, edgeVec), normEdgeRay) / normEdgeRayMagnitude;
            float edgeDistance = Vector3.Dot(Vector3.Cross(diff, rayDir), normEdgeRay) /
                                 (normEdgeRayMagnitude);

            if (rayDistance >= 0 && edgeDistance >= 0 && edgeDistance <= 1.0f)
            {
                Vector3 rayPoint = rayOrigin + rayDir * rayDistance;
                Vector3 edgePoint = edgeStart + Vector3.Project(rayPoint - edgeStart, edgeVec);
                var diff2 = rayPoint - edgePoint;
                // The lines must actually meet: the closest points have to lie within sqrt(0.001),
                // about 0.032 units, of each other.
                if (diff2.sqrMagnitude < 0.001f)
                {
                    distance = rayDistance;
                    return true;
                }
            }

            return false;
        }

        public static bool RayhitToEdge(Vector3 edgeP0, Vector3 edgeP1, Ray ray, out float outT,
            float hitRadius = 0.02f)
        {
            outT = 3e10f;

            Quaternion bounToRight = Quaternion.FromToRotation((edgeP1 - edgeP0).normalized, Vector3.forward);

            Vector3 rightO = bounToRight * (ray.origin - edgeP0);
            Vector3 rightDir = bounToRight * ray.direction;

            float rightIx = rightO.x;
            float rightIy = rightO.y;
            float rightDirX = rightDir.x;
            float rightDirY = rightDir.y;

            // Unlike RayhitToEdgeAffectCameraDist, the radius is used as given, so the pick width
            // does not grow with distance.
            float adjustedHitRadius = hitRadius;

            var solve = MathUtility.SolveQuadraticEquation(rightDirX * rightDirX + rightDirY * rightDirY,
                2 * (rightIx * rightDirX) + 2 * (rightIy * rightDirY),
                rightIx * rightIx + rightIy * rightIy - adjustedHitRadius * adjustedHitRadius);
            if (solve == null)
                return false;

            outT = solve[0];
            Vector3 hitPoint = rightO + rightDir * outT;
            if (hitPoint.z < -adjustedHitRadius || hitPoint.z > Vector3.Distance(edgeP0, edgeP1) + adjustedHitRadius)
                return false;
            return true;
        }

        public static bool RayIntersectsEdgeDouble(Vector3 edgeV0, Vector3 edgeV1, Ray ray, out float distance)
        {
            // v0 and v1 are the ray origin and direction, v2 and v3 the edge ends. The math
            // matches RayIntersectsEdge but runs in double precision.
            Vector3d v0 = new Vector3d(ray.origin);
            Vector3d v1 = new Vector3d(ray.direction);
            Vector3d v2 = new Vector3d(edgeV0);
            Vector3d v3 = new Vector3d(edgeV1);

            distance = 0;

            Vector3d edge = v3 - v2;
            Vector3d cross1 = Vector3d.Cross(edge, v1);
            double cross1Length = cross1.magnitude;

            // The parallel test compares the cross-product length itself, not its square, against
            // 1e-6.
            if (System.Math.Abs(cross1Length) < 0.000001)
                return false;

            Vector3d diff = v2 - v0;
            // diff points the opposite way from RayIntersectsEdge, hence the leading minus signs.
            // u is the edge fraction and t the ray parameter.
            double u = -Vector3d.Dot(Vector3d.Cross(diff, v1), cross1) / (cross1Length * cross1Length);
            double t = -Vector3d.Dot(Vector3d.Cross(diff, edge), cross1) / (cross1Length * cross1Length);

            Vector3d rayIntersection = v0 + v1 * t;
            Vector3d edgeIntersection = Vector3d.Project(rayIntersection - v2, edge) + v2;
            var distBetweenIntersections = (rayIntersection - edgeIntersection).sqrMagnitude;

            // A squared gap below 1e-6 means the closest points lie within 0.001 units of each
            // other.
            if (u >= 0 && u <= 1.0 && t >= 0 && distBetweenIntersections < 0.000001)
            {
                distance = (float)t;
                return true;
            }

            return false;
        }

        public static bool RayhitToFace(EdMesh edMesh, int faceID, Ray localRay, out float outT)
        {
            outT = 0;
            Debug.Assert(faceID < edMesh.MeshCache.TriangleIndicesLength);
            // Uses the face's cached triangulation. Each triangle's entries are loop ids, mapped
            // through LoopPool to vertex ids before positions are read.
            int triangleNum = edMesh.MeshCache.GetTriangleCount(edMesh, faceID);

            if (triangleNum == 0)
                return false;

            int[] vertexIDs = new int[3];
            for (int j = 0; j < triangleNum; j++)
            {
                edMesh.MeshCache.GetTriangeIndexRange(faceID, j, ref vertexIDs, 0);
                // Returns on the first triangle hit in front of the origin instead of comparing
                // all triangles, so outT is that triangle's distance.
                if (MathUtility.Rayhit(localRay,
                        edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(vertexIDs[0])),
                        edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(vertexIDs[1])),
                        edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(vertexIDs[2])), out outT) && outT >= 0.0f)
                    return true;
            }

            return false;
        }

        public static bool RaycastToSphere(Ray ray, Vector3 center, float radius)
        {
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction;

            Vector3 oc = center - origin;
            float ocLengthSquared = oc.sqrMagnitude;
            float radiusSquared = radius * radius;

            // Check if ray starts inside the sphere
            if (ocLengthSquared < radiusSquared)
                return false;

            // A centre behind the origin along the ray is a miss.
            float dotProduct = Vector3.Dot(oc, direction);

            if (dotProduct < 0)
                return false;

            float squaredDotProduct = dotProduct * dotProduct;

            // |oc|^2 - (oc.dir)^2 is the squared distance from the centre to the ray line when the
            // direction has unit length. Example: centre (0,2,10), radius 3 and dir (0,0,1) give
            // 104 - 100 = 4 <= 9, a hit.
            if (ocLengthSquared - squaredDotProduct > radiusSquared)
                return false;

            return true;
        }

        public static int FindNearestVertex(Camera camera, Rect viewRect, EdMesh mesh, Ray localRay, out float outT)
        {
            float near = 3e10f;
            var vertIter = new VertexIter(mesh);
            int id = -1;

            var cam = camera;
            // The camera position is moved into mesh-local space to match localRay and the vertex
            // positions.
            var localCameraPos = CyneZaEditableMeshUtility.GetCurrentLocalTM()
                .MultiplyPoint(cam.transform.position);
            // Screen size here is the diagonal of viewRect, the same measure GetScreenSize takes
            // from the camera pixel rect.
            float maxSize = Vector2.Distance(viewRect.min, viewRect.max);
            foreach (int i in vertIter)
            {
                float t;
                if (UMXUtility.RayhitToVertex(mesh, i, localRay, localCameraPos, maxSize, out t))
                {
                    if (t < near)
                    {
                        near = t;
                        id = i;
                    }
                }
            }

            // When no vertex was hit, id stays -1 and outT is 0.
            outT = id != -1 ? near : 0.0f;
            return id;
        }

        public static int FindNearestEdge(EdMesh edMesh, int faceId, Ray localRay)
        {
            EdFaceHelper f = new EdFaceHelper(edMesh, faceId);
            float t;
            // Picks by the plane hit, not by a ray-edge test. The ray meets the face plane, and
            // among the edges from FaceEdgeIter the winner is the one whose 2D line, in plane
            // coordinates, has the smallest absolute Line2D distance to the hit point. -1 means
            // the plane was missed.
            if (f.Plane.Rayhit(localRay, out t))
            {
                float near = 3e10f;
                int id = -1;
                Vector2 hitPosPlane = f.Plane.ToPlaneCoord(localRay.origin + localRay.direction * t);
                var edgeIter = new FaceEdgeIter(edMesh, faceId, false);
                foreach (int edgeId in edgeIter)
                {
                    EdEdgeHelper e = new EdEdgeHelper(edMesh, edgeId);
                    float dist = Mathf.Abs(new Line2D(f.Plane.ToPlaneCoord(e.V0Pos), f.Plane.ToPlaneCoord(e.V1Pos))
                        .CalcDistance(hitPosPlane));

                    if (dist < near)
                    {
                        near = dist;
                        id = edgeId;
                    }
                }

                return id;
            }

            return -1;
        }

        public static int RayhitToFaceEdges(EdMesh edMesh, int faceId, Ray localRay, out float outT, float screenSize)
        {
            // The best score so far doubles as the hit radius for the next edge, so each later
            // edge must beat it.
            float near = EdgePickingRange;
            int id = -1;

            // 면의 외부 에지
            var edgeIter = new FaceEdgeIter(edMesh, faceId, false);
            foreach (int edgeId in edgeIter)
            {
                float t;
                if (RayhitToEdgeSegment(edMesh, edgeId, localRay, out t, screenSize, near))
                {
                    near = t;
                    id = edgeId;
                }
            }

            // 면의 내부 홀 에지
            var holeIter = new FaceHoleInFaceIter(edMesh, faceId);
            foreach (int holeId in holeIter)
            {
                // The hole iterator may yield dead holes; these are skipped.
                if (!edMesh.FaceHolePool.IsAlive(holeId))
                    continue;

                var holeEdgeIter = new FaceHoleEdgeIter(edMesh, holeId);
                foreach (int edgeId in holeEdgeIter)
                {
                    float t;
                    if (RayhitToEdgeSegment(edMesh, edgeId, localRay, out t, screenSize, near))
                    {
                        near = t;
                        id = edgeId;
                    }
                }
            }

            outT = id != -1 ? near : 0.0f;
            return id;
        }

        public static int RayhitToFaceVertices(EdMesh edMesh, int faceID, Ray localRay, Vector3 localCameraPos,
            float screenSize, out float outT)
        {
            // Like FindNearestVertex, but limited to this face's vertices and those of its live
            // holes; the smallest ray distance wins.
            float near = 3e10f;
            int id = -1;
            var vertIter = new FaceVertexIter(edMesh, faceID, false);
            foreach (int i in vertIter)
            {
                float t;
                if (RayhitToVertex(edMesh, i, localRay, localCameraPos, screenSize, out t))
                {
                    if (t < near)
                    {
                        near = t;
                        id = i;
                    }
                }
            }

            var holeInFaceIter = new FaceHoleInFaceIter(edMesh, faceID);
            foreach (var holeInFaceID in holeInFaceIter)
            {
                if (!edMesh.FaceHolePool.IsAlive(holeInFaceID))
                    continue;

                var vert = new FaceHoleVertexIter(edMesh, holeInFaceID);
                foreach (int i in vert)
                {
                    float t;
                    if (RayhitToVertex(edMesh, i, localRay, localCameraPos, screenSize, out t))
                    {
                        if (t < near)
                        {
                            near = t;
                            id = i;
                        }
                    }
                }
            }

            outT = id != -1 ? near : 0.0f;
            return id;
        }

        public static int FindNearestFace(EdMesh edMesh, Ray localRay, out float outT)
        {
            // Tests every face and keeps the smallest ray distance; returns -1 with outT 0 when
            // nothing is hit.
            float near = 3e10f;
            var vertIter = new FaceIter(edMesh);
            int id = -1;
            foreach (int i in vertIter)
            {
                float t;
                if (RayhitToFace(edMesh, i, localRay, out t))
                {
                    if (t < near)
                    {
                        near = t;
                        id = i;
                    }
                }
            }

            outT = id != -1 ? near : 0.0f;
            return id;
        }

        public static int FindNearestFace(EdMesh edMesh, int[] nearstFaceIDs, Ray localRay, out float outT)
        {
            float near = 3e10f;
            int id = -1;
            foreach (int i in nearstFaceIDs)
            {
                float t;
                // Ids in the candidate array may refer to dead faces; IsAlive filters them out
                // before any ray test.
                if (edMesh.FacePool.IsAlive(i) && RayhitToFace(edMesh, i, localRay, out t))
                {
                    if (t < near)
                    {
                        near = t;
                        id = i;
                    }
                }
            }

            outT = id != -1 ? near : 0.0f;
            return id;
        }

        public static int FindNearestFace(EdMesh edMesh, PlaneEx plane, Ray localRay, out float outT)
        {
            outT = 0.0f;
            return -1;
        }

        public static Ray ToLocalRay(Ray worldRay)
        {
            // The direction goes through MultiplyVector without being normalized. A scaled local
            // matrix therefore changes its length, and with it every t measured along the local
            // ray.
            return new Ray()
            {
                origin = CyneZaEditableMeshUtility.GetCurrentLocalTM().MultiplyPoint(worldRay.origin),
                direction = CyneZaEditableMeshUtility.GetCurrentLocalTM().MultiplyVector(worldRay.direction)
            };
        }

        public static bool GetIntersection(Vector2 p1, Vector2 p2, Vector2 q1, Vector2 q2, out Vector2 intersection)
        {
            intersection = Vector2.zero;

            // A zero denominator means the segments are parallel or collinear.
            float denominator = (p1.x - p2.x) * (q1.y - q2.y) - (p1.y - p2.y) * (q1.x - q2.x);

            if (Mathf.Approximately(denominator, 0f))
            {
                return false; // 교차점이 존재하지 않음
            }

            // t is the fraction along p1->p2 and u the fraction along q1->q2; both must lie in
            // 0..1. Example: (0,0)-(2,2) and (0,2)-(2,0) give a denominator of -8, t 0.5 and
            // intersection (1,1).
            float t = ((p1.x - q1.x) * (q1.y - q2.y) - (p1.y - q1.y) * (q1.x - q2.x)) / denominator;
            float u = ((p1.x - q1.x) * (p1.y - p2.y) - (p1.y - q1.y) * (p1.x - p2.x)) / denominator;

            if (t >= 0f && t <= 1f && u >= 0f && u <= 1f)
            {
                intersection = new Vector2(p1.x + t * (p2.x - p1.x), p1.y + t * (p2.y - p1.y));
                return true;
            }

            return false; // 교차점이 존재하지 않음
        }

        public static float GetAdaptedVertexSize(Camera camera, Vector3 worldPos)
        {
            // The size is camera distance over the screen diagonal, times 10.5. Example: 10 units
            // away on a 1920x1080 view gives 10.5*10/2202.9, about 0.048.
            float distFromCamera = Vector3.Distance(camera.transform.position, worldPos);
            return 10.5f * distFromCamera * (1 / GetScreenSize(camera));
        }

        public static float GetScreenSize(Camera camera)
        {
            // Without a camera the size falls back to 1, so callers that divide by it stay finite.
            if (camera == null)
                return 1.0f;

            return Vector2.Distance(camera.pixelRect.min, camera.pixelRect.max);
        }

        public static Vector2 LocalPosToCameraPos(Camera camera, Vector3 localPos)
        {
            // Converts the local position to world space with the current world matrix, then gives
            // its 2D coordinates on a PlaneEx built from the camera's forward direction and far
            // clip distance.
            PlaneEx camPlane = new PlaneEx(camera.transform.forward, camera.farClipPlane);
            return camPlane.ToPlaneCoord(
                CyneZaEditableMeshUtility.GetCurrentWorldTM().MultiplyPoint3x4(localPos));
        }

        public static Vector2 TransformUV(Vector2 uv, FaceUVParam faceUVParam, Vector2 uvCenter)
        {
            // Scales with magnitude below 0.0001 become 0.0001, so the inverse scale below stays
            // finite.
            float uvSx = Mathf.Abs(faceUVParam.uvScale.x) < 0.0001f ? 0.0001f : faceUVParam.uvScale.x;
            float uvSy = Mathf.Abs(faceUVParam.uvScale.y) < 0.0001f ? 0.0001f : faceUVParam.uvScale.y;

            // Applies inverse scale, then rotation by uvRotation degrees about Z, around uvCenter,
            // then adds uvShift. Example: scale (2,2), rotation 0, shift (0.1,0), centre (0.5,0.5)
            // and uv (1,1) give (0.5,0.5)/2 = (0.25,0.25), and adding shift and centre gives
            // (0.85,0.75).
            var uvTm = Matrix4x4.TRS(Vector3.zero, Quaternion.AngleAxis(faceUVParam.uvRotation, Vector3.forward),
                new Vector3(1f / uvSx, 1f / uvSy, 1f));
            // Only x and y of this result are used.
            var scaleUV = uvTm.MultiplyVector(new Vector3(uv.x - uvCenter.x, uv.y - uvCenter.y, 1.0f));
            return (Vector2)new Vector3(scaleUV.x + faceUVParam.uvShift.x + uvCenter.x,
                scaleUV.y + faceUVParam.uvShift.y + uvCenter.y);
        }


        public static Vector2 CalculateTexCoords(Vector3 pos, Vector3 normal)
        {
            Vector2 texCoord;
            Vector3 binormal, tangent;
            // Box projection: x is the position dotted with the U axis, and y is the negated dot
            // with the V axis, for the normal's dominant direction. Example: normal (0.2,0.9,0.1)
            // selects +Y with axes (1,0,0) and (0,0,-1), so pos (3,0,2) maps to (3,2).
            CalculateTextureBasis(normal, out binormal, out tangent);

            texCoord.x = Vector3.Dot(pos, binormal);
            texCoord.y = -Vector3.Dot(pos, tangent);
            return texCoord;
        }

        public static Vector3 CalculateFaceCenterPos(EdMesh edMesh, int faceID)
        {
            // Plain average of the positions FaceVertexIter yields. A face with no vertices gives
            // 0/0, so every component is NaN.
            Vector3 sum = Vector3.zero;
            int count = 0;
            foreach (int vertexId in new FaceVertexIter(edMesh, faceID, false))
            {
                count++;
                sum += edMesh.VertexPool.GetPos(vertexId);
            }

            return sum / count;
        }

        public static void CalculateTextureBasis(Vector3 normal, out Vector3 basisU, out Vector3 basisV)
        {
            Vector3 texX;
            Vector3 texY;
            // Both bases start as the axes from CalcTextureAxis. The checks below find the first
            // non-zero component of each axis.
            CalcTextureAxis(normal, out texX, out texY);

            basisU = texX;
            basisV = texY;
            int setZeroIndex0;

            if (texX.x != 0.0f)
                setZeroIndex0 = 0;
            else if (texX.y != 0.0f)
                setZeroIndex0 = 1;
            else
                setZeroIndex0 = 2;

            int setZeroIndex1;

            if (texY.x != 0.0f)
                setZeroIndex1 = 0;
            else if (texY.y != 0.0f)
                setZeroIndex1 = 1;
            else
                setZeroIndex1 = 2;

            basisU[setZeroIndex0] = texX[setZeroIndex0];
            basisU[setZeroIndex1] = texX[setZeroIndex1];

            basisV[setZeroIndex0] = texY[setZeroIndex0];
            basisV[setZeroIndex1] = texY[setZeroIndex1];
        }

        public static void CalcTextureAxis(Vector3 normal, out Vector3 xv, out Vector3 yv)
        {
            int bestaxis;
            float dot, best;

            best = -1.0f;
            bestaxis = 0;

            // The first entry of each triple is compared with the normal, and the largest dot
            // wins; ties keep the earlier triple. best starts at -1, so even a zero normal picks
            // triple 0 (+Y).
            for (int i = 0; i < ElementalAxes.Length / 3; i++)
            {
                dot = Vector3.Dot(normal, ElementalAxes[i * 3]);
                if (dot > best)
                {
                    best = dot;
                    bestaxis = i;
                }
            }

            xv = ElementalAxes[bestaxis * 3 + 1];
            yv = ElementalAxes[bestaxis * 3 + 2];
        }

        /// <summary>
        /// Six triples of (direction, U axis, V axis) for +Y, -Y, +X, -X, +Z and -Z, read three at
        /// a time by CalcTextureAxis.
        /// </summary>
        private static Vector3[] ElementalAxes = {
            new(0.0f, 1.0f, 0.0f), new(1.0f, 0.0f, 0.0f), new(0.0f, 0.0f, -1.0f), new(0.0f, -1.0f, 0.0f),
            new(1.0f, 0.0f, 0.0f), new(0.0f, 0.0f, 1.0f), new(1.0f, 0.0f, 0.0f), new(0.0f, 0.0f, 1.0f),
            new(0.0f, -1.0f, 0.0f), new(-1.0f, 0.0f, 0.0f), new(0.0f, 0.0f, -1.0f), new(0.0f, -1.0f, 0.0f),
            new(0.0f, 0.0f, 1.0f), new(-1.0f, 0.0f, 0.0f), new(0.0f, -1.0f, 0.0f), new(0.0f, 0.0f, -1.0f),
            new(1.0f, 0.0f, 0.0f), new(0.0f, -1.0f, 0.0f)
        };

        public static int FindSharedFaceIDsFromTwoVertices(EdMesh edMesh, int vertex0ID, int vertex1ID)
        {
            var vertexHelper0 = new EdVertexHelper(edMesh, vertex0ID);
            var vertexHelper1 = new EdVertexHelper(edMesh, vertex1ID);

            int sharedFaceID = -1;
            vertexHelper0.FindAllFaceIDs(out var faceIDs0);
            vertexHelper1.FindAllFaceIDs(out var faceIDs1);
            // break leaves only the inner loop and the outer loop keeps going. With several shared
            // faces, the last match in faceIDs0 order is returned; -1 if there is none.
            foreach (var faceID0 in faceIDs0)
                foreach (var faceID1 in faceIDs1)
                    if (faceID0 == faceID1)
                    {
                        sharedFaceID = faceID0;
                        break;
                    }

            return sharedFaceID;
        }

        public static int FindSharedFaceIDFromTwoEdges(EdMesh edMesh, int edge0ID, int edge1ID)
        {
            // Returns the first face around edge0, in radial order, that also lies around edge1;
            // -1 when the edges share no face.
            foreach (var radialFace0 in new RadialFaceIter(edMesh, edge0ID))
            foreach (var radialFace1 in new RadialFaceIter(edMesh, edge1ID))
                if (radialFace0 == radialFace1)
                    return radialFace0;
            return -1;
        }

        public static bool IsPointLocatedOnEdge(EdMesh edMesh, Vector3 point, int edgeID)
        {
            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            // True only when the closest-position query succeeds with isSegment set and the point
            // is equivalent to that closest position under Comparer.IsEquivalent.
            if (MathUtility.FindClosestPosOnEdge(point, edgeHelper.V0Pos, edgeHelper.V1Pos, out var closestPos,
                    out var isSegment) && isSegment)
                if ((Comparer.IsEquivalent(point, closestPos)))
                    return true;
            return false;
        }

        /// <summary>
        /// Split points fall before any uppercase letter except at the start, at runs of
        /// whitespace, underscore or non-word characters, and at a digit run followed by letters.
        /// That digit run is a capture group, so Regex.Split keeps it as its own piece.
        /// </summary>
        static string splitPattern = @"(?<!^)(?=[A-Z])|[\s_\W]+|(\d+)(?=[a-zA-Z]+)";
        /// <summary>
        /// Words ignored by MirrorBone, matched after lower-casing.
        /// </summary>
        static string[] leftRightStrings = { "left", "right", "l", "r" };

        // 문자열을 단어 단위로 분리하여 집합으로 반환하는 함수
        public static List<string> SplitWords(string input)
        {
            // Example: 'LeftArm_01' gives Left, Arm and 01. Empty pieces from leading separators
            // or back-to-back matches are removed, and case is kept.
            List<string> wordsArray = Regex.Split(input, splitPattern).ToList<string>();
            wordsArray.RemoveAll(a => string.IsNullOrEmpty(a));
            return wordsArray;
        }

        // 두 문자열 간의 단어 차이를 구하는 함수
        public static List<string> DifferenceWords(string inputA, string inputB)
        {
            // These are set operations, so duplicates collapse and the comparison is
            // case-sensitive; words found only in A come first, then those found only in B.
            List<string> wordsA = SplitWords(inputA);
            List<string> wordsB = SplitWords(inputB);

            // A-B와 B-A 차집합의 합집합을 반환
            return wordsA.Except(wordsB).Union(wordsB.Except(wordsA)).ToList<string>();
        }

        // 대칭되는 본 이름인지 체크한다.
        public static bool MirrorBone(string inputA, string inputB)
        {
            // Names pair up when every differing word is a left/right marker in any case. Example:
            // 'LeftArm' and 'RightArm' differ only by Left and Right, both removed, so the result
            // is true. 'Arm_L' and 'Hand_R' keep Arm and Hand, so it is false. Identical names
            // also give true.
            var difs = DifferenceWords(inputA, inputB);
            difs.RemoveAll((a) => leftRightStrings.Contains(a.ToLower()));
            
            return difs.Count == 0;
        }
    }
}
