/*
 * Sweeps the outline of one face around the closed vertex loop of another face and puts the result
 * on a new game object. The path loop is rotated to start at the edge nearest the profile's
 * centre. Each path vertex then gets a bisecting plane and an outgoing direction. The profile is
 * carried from plane to plane to make one vertex ring per path vertex, and neighbouring rings are
 * joined with quads. The original's rotation is baked into the vertices while its position goes on
 * the new transform, and the built result is handed to GameObjectDelegate.CreateObject.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.CyneZa.Runtime
{
    public class FollowNewCyneZaEditableMeshUndoExecutor
    {
        public static CyneZaEditableMesh Execute(CyneZaEditableMesh modelerMesh, EdMesh inEdMesh, int targetFaceID, int pathFaceID)
        {
            modelerMesh.GetEdMesh();

            GameObject newGameObject = new GameObject(modelerMesh.gameObject.name);
            Transform parentTransform = modelerMesh.gameObject.transform.parent;
            // When the new object's scene differs from the original's, the original itself becomes
            // the parent instead of its parent.
            if (newGameObject.scene != modelerMesh.gameObject.scene)
                parentTransform = modelerMesh.gameObject.transform;

            newGameObject.transform.position = modelerMesh.gameObject.transform.position;
            Quaternion rotation = modelerMesh.gameObject.transform.rotation;

            CyneZaEditableMesh newmodelerMesh = newGameObject.AddComponent<CyneZaEditableMesh>();
            EdMesh newEdMesh = newmodelerMesh.GetEdMesh();

            // The new mesh's material list is emptied, then refilled with the same Material
            // references in the same order.
            if (modelerMesh.Materials != null)
            {
                newmodelerMesh.Materials.Clear();
                foreach (Material m in modelerMesh.Materials)
                    newmodelerMesh.Materials.Add(m);
            }

            List<Vector3> path = GetOptimalPath(inEdMesh, targetFaceID, pathFaceID);
            List<PlaneEx> planes;
            List<Vector3> directions;
            Calculate(path, out planes, out directions);

            List<Vector3> sourcePosition = new List<Vector3>();
            // fid here holds vertex IDs of the target face. Their positions form the profile that
            // is swept.
            foreach (int fid in new FaceVertexIter(inEdMesh, targetFaceID))
            {
                EdVertexHelper vertex = new EdVertexHelper(inEdMesh, fid);
                Vector3 position = vertex.Pos;
                sourcePosition.Add(position);
            }

            Vector3 normal = new EdFaceHelper(inEdMesh, targetFaceID).Plane.Normal;
            ModifyVertices(sourcePosition, normal, directions[0]);

            List<List<int>> newVerticesGroup = CreateNewVertices(newEdMesh, sourcePosition, planes, directions);

            CreateNewFaces(newEdMesh, newVerticesGroup);

            foreach (int vertexID in new VertexIter(newEdMesh))
            {
                EdVertexHelper vertexHelper = new EdVertexHelper(newEdMesh, vertexID);
                // Only rotation is applied to the vertices, because the world position already
                // sits on the new transform. Scale is not carried over.
                vertexHelper.Pos = rotation * vertexHelper.Pos;
            }

            newEdMesh.InvalidateCache();
            newEdMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);

            newmodelerMesh.Build(true);

            GameObjectDelegate.CreateObject.Invoke(newGameObject, parentTransform, true, "Follow CyneZa Object");

            return newmodelerMesh;
        }

        private static List<Vector3> GetOptimalPath(EdMesh inEdMesh, int targetFaceID, int pathFaceID)
        {
            // The profile centre is the middle of the axis-aligned box around its vertices, not
            // their average.
            AABB bound = new AABB();
            bound.Reset();
            foreach (int fid in new FaceVertexIter(inEdMesh, targetFaceID))
            {
                EdVertexHelper vertex = new EdVertexHelper(inEdMesh, fid);
                bound.Add(vertex.Pos);
            }

            Vector3 cenString = bound.GetCenter();
            float minValue = float.MaxValue;
            int minIdx = -1;
            List<Vector3> loop_pos_list = new List<Vector3>();

            var vertexIDs = new FaceVertexIter(inEdMesh, pathFaceID).ToList();
            for (int i = 0; i < vertexIDs.Count; ++i)
            {
                EdVertexHelper startVertexHelper = new EdVertexHelper(inEdMesh, vertexIDs[i]);
                // Edge i runs from vertex i to vertex i+1 and wraps to vertex 0 after the last.
                // Its midpoint is measured against the profile centre.
                EdVertexHelper endVertexHelper = new EdVertexHelper(inEdMesh, vertexIDs[(i + 1) % vertexIDs.Count]);
                Vector3 cenPos = (startVertexHelper.Pos + endVertexHelper.Pos) * 0.5f;
                loop_pos_list.Add(startVertexHelper.Pos);
                float distance = Vector3.Distance(cenPos, cenString);
                if (minValue > distance)
                {
                    minValue = distance;
                    minIdx = i;
                }
            }

            // Rotates the list to start at the first vertex of the nearest edge. With A,B,C,D and
            // minIdx 2, A,B is appended and then removed from the front, leaving C,D,A,B. If the
            // path face yields no vertices, minIdx stays -1 and GetRange throws.
            var tmpList = loop_pos_list.GetRange(0, minIdx);
            loop_pos_list.AddRange(tmpList);
            loop_pos_list.RemoveRange(0, minIdx);

            return loop_pos_list;
        }

        private static void Calculate(List<Vector3> path, out List<PlaneEx> planes, out List<Vector3> directions)
        {
            planes = new List<PlaneEx>();
            directions = new List<Vector3>();
            // The path is closed: the first point's predecessor is the last point, and the last
            // point's successor is the first.
            for (int i = 0; i < path.Count; ++i)
            {
                Vector3 before = path[(i - 1 + path.Count) % path.Count];
                Vector3 current = path[(i) % path.Count];
                Vector3 after = path[(i + 1 + path.Count) % path.Count];

                Vector3 beforeDir = (current - before).normalized;
                Vector3 nextDir = (after - current).normalized;

                // The plane normal bisects the incoming and outgoing directions. At a square
                // corner with (1,0,0) in and (0,1,0) out it is about (0.707,0.707,0), so the ring
                // meets both segments at the same angle. If the path folds straight back, the sum
                // is zero and Normalize leaves a zero vector.
                Vector3 dir = (beforeDir + nextDir);
                dir.Normalize();

                // directions[i] is the outgoing segment from point i, while planes[i] passes
                // through point i itself.
                directions.Add(nextDir);
                planes.Add(new PlaneEx(dir, current));
            }
        }

        private static List<List<int>> CreateNewVertices(EdMesh newEdMesh, List<Vector3> sourcePosition, List<PlaneEx> planes, List<Vector3> directions)
        {
            List<List<int>> newVerticesGroup = new List<List<int>>();
            var prevVertices                 = sourcePosition;

            for (int i = 0; i < planes.Count; ++i)
            {
                List<int>     newVertices   = new List<int>();
                List<Vector3> tempVertices  = new List<Vector3>();

                foreach (Vector3 pos in prevVertices)
                {
                    float hitLength;
                    // Ring i is the previous ring pushed along segment i until it meets the next
                    // point's plane. So ring i lies on planes[i+1], and the last ring lands on
                    // planes[0]. The profile adds no vertices of its own. The bool result of
                    // Rayhit is not checked, and hitLength is used as returned.
                    planes[(i + 1) % planes.Count].Rayhit(new Ray(pos, directions[i]), out hitLength);
                    
                    Vector3 newPos  = pos + directions[i] * hitLength   ;
                    int     vid     = newEdMesh.CreateVertex(newPos)    ;

                    tempVertices    . Add(newPos);
                    newVertices     . Add(vid   );
                }

                newVerticesGroup.Add(newVertices);
                prevVertices = tempVertices;
            }

            return newVerticesGroup;
        }

        private static void CreateNewFaces(EdMesh newEdMesh, List<List<int>> newVerticesGroup)
        {
            for (int i = 0; i < newVerticesGroup.Count; ++i)
            {
                var currVertices = newVerticesGroup[i]              ;
                // The last ring is joined back to the first, closing the sweep into a loop.
                var nextVertices = newVerticesGroup[(i + 1) % newVerticesGroup.Count];

                for (int j = 0; j < currVertices.Count; ++j)
                {
                    List<int> vertices = new List<int>()            ;
                    // Each quad lists curr[j+1], curr[j], next[j], next[j+1]. With a two-vertex
                    // profile, j=0 gives c1,c0,n0,n1 and j=1 gives c0,c1,n1,n0: the same four
                    // vertices with opposite winding.
                    vertices.Add(currVertices[(j + 1) % currVertices.Count]);
                    vertices.Add(currVertices[j]                    );
                    vertices.Add(nextVertices[j]                    );
                    vertices.Add(nextVertices[(j+1) % nextVertices.Count]  );


                    newEdMesh.CreateFace(vertices);
                }
            }
        }

        private static void ModifyVertices(List<Vector3> sourcePosition, Vector3 planeNormal, Vector3 pathDirection)
        {
            // 첫 이동 방향이 배경 평면과 꼭 수직인 법은 없지만, 이제까지 Box 만 지원해 왔기 때문에 그 것을 의식한 처리.

            float dot = Vector3.Dot(planeNormal, pathDirection);
            // A positive dot means the first segment leaves along the face normal. Reversing the
            // profile order then flips the winding of every quad built from it.
            if (dot > 0)
            {
                sourcePosition.Reverse();
            }

            // 선이 바닥면과 수직일 수도 있고 평행할 수도 있다.

            float           minMofussilDot  = float.MaxValue;
            float           maxMofussilDot  = float.MinValue;
            (int, int)      pair            = (int.MaxValue, int.MaxValue);

            // This exact comparison fires only when the first path direction lies precisely in the
            // face plane.
            if(dot == 0)
            {
                // 수직일 경우

                for (int i= 0; i< sourcePosition.Count; i++)
                {
                    for( int j = i + 1; j < sourcePosition.Count; j++)
                    {                      
                        Vector3 dir         = sourcePosition[j] - sourcePosition[i];
                        float   mofussilDot = Vector3.Dot(pathDirection, dir.normalized);
                        // The pair whose connecting direction is most perpendicular to the path
                        // wins. Ties go to the longer pair, and maxMofussilDot holds that length,
                        // not a dot value.
                        if( Mathf.Abs(mofussilDot) < minMofussilDot)
                        {
                            minMofussilDot  = Mathf.Abs(mofussilDot);
                            pair            = (i, j);
                            maxMofussilDot  = dir.magnitude;
                        }
                        else if( Mathf.Abs(mofussilDot) == minMofussilDot &&
                                 maxMofussilDot < dir.magnitude)
                        {
                            pair            = (i, j);
                            maxMofussilDot  = dir.magnitude;
                        }
                    }
                }

                Vector3 v0 = sourcePosition[pair.Item1];
                Vector3 v1 = sourcePosition[pair.Item2];
                // The profile shrinks to the two chosen points. Unity's Vector3 == compares
                // approximately, so near-duplicates of either point also stay. With fewer than two
                // positions, pair stays at int.MaxValue and the indexing above throws.
                sourcePosition.RemoveAll(x => x != v0 && x != v1);
            }          
        }
    }
}
