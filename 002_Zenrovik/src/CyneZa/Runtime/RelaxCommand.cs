/*
 * Relax brush that moves each brushed interior vertex toward the centroid of its neighbours,
 * projected back onto its adjacent faces. The first pass computes a target for each vertex from
 * unmodified positions and stores it in newVertexIDs. The second pass blends each vertex toward
 * its target by its strength. Because every target is computed before any vertex moves, the result
 * does not depend on the order of the vertex array.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class RelaxCommand : BrushCommand
    {
        /// <summary>
        /// Reused across calls and cleared at the start of each ProcessBrush. It is keyed by vertex
        /// ID, so a vertex ID that appears twice in newVertices makes Add throw.
        /// </summary>
        private Dictionary<int, Vector3> newVertexIDs = new Dictionary<int, Vector3>();
        public RelaxCommand() : base()
        {
        }

        public RelaxCommand(AnimationCurve fallOff) : base(null, null, fallOff)
        {
        }

        protected override bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths)
        {
            newVertexIDs.Clear();
            for (int i = 0; i < newVertices.Length; i++)
            {
                //// 대상 vertex 정보를 가지고 온다.
                int VID = newVertices[i];
                var VHelper = new EdVertexHelper(edMesh, VID);

                // Single and border vertices get no target and keep their position.
                if (false == VHelper.IsSingle() && // single 이 아니고
                    false == VHelper.IsBorder())  // border 가 아닌 경우만
                {
                    // 연결된 vertex 의 평균이 새로운 위치가 된다.
                    VHelper.FindAllEdgeIDs(out var edgeIDs);
                    Vector3 NewPos = Vector3.zero;
                    Vector3 NormalDir = Vector3.zero;
                    foreach(var edgeID in edgeIDs)
                    {
                        EdEdgeHelper EHelper = new EdEdgeHelper(edMesh, edgeID);
                        int ConnectedVID = EHelper.GetAnotherVID(VID);
                        EdVertexHelper VConnected = new EdVertexHelper(edMesh, ConnectedVID);
                        NewPos += VConnected.Pos;
                    }
                    // This is the neighbour centroid; for example, neighbours at (0,1,0) and
                    // (2,1,0) give (1,1,0).
                    NewPos /= edgeIDs.Count;

                    // 연결된 faces 의 normal 을 구해서 평균 낸 normal 방향으로 ray 를 쏜다.
                    VHelper.FindAllFaceIDs(out var faceIDs);
                    foreach(var faceID in faceIDs)
                    {
                        EdFaceHelper FHelper = new EdFaceHelper(edMesh, faceID);
                        NormalDir += FHelper.Plane.Normal;
                    }
                    // Sums the adjacent face normals. Opposing normals can cancel to zero, a case
                    // the sqrMagnitude check below catches.
                    NormalDir.Normalize();

                    // 해당 ray 에 충돌된 가장 가까운 faceID 를 찾는다.
                    var NearestHitVertPos = float.MaxValue;
                    var ray = new Ray
                    {
                        origin = NewPos,
                        direction = -NormalDir
                    };
                    // A zero normal gives the ray no direction, so the vertex gets no target and
                    // does not move.
                    if (NormalDir.sqrMagnitude > float.Epsilon)
                    {
                        // The face cache of the command's mesh is synced once, before the Rayhit
                        // calls on its faces.
                        GetEdMesh().MeshCache.SyncFaceCachePool();
                        foreach (var faceID in faceIDs)
                        {
                            EdFaceHelper FHelper = new EdFaceHelper(edMesh, faceID);
                            if (FHelper.Rayhit(ray, out Vector3 _, out Vector3 _, out float hitDistance))
                            {
                                // Comparing magnitudes keeps the hit nearest the centroid,
                                // whatever the sign of the distance.
                                if (Math.Abs(hitDistance) < Math.Abs(NearestHitVertPos))
                                {
                                    NearestHitVertPos = hitDistance;
                                }
                            }
                        }

                        // If no adjacent face is hit, the vertex gets no target.
                        if (NearestHitVertPos != float.MaxValue)
                        {
                            // 해당 face 에 충돌된 vertex 를 새로운 위치로 갱신한다.
                            newVertexIDs.Add(VID, NewPos + (ray.direction * NearestHitVertPos));
                        }
                    }
                }
            }

            for (int i = 0; i < newVertices.Length; i++)
            {
                //// 대상 vertex 정보를 가지고 온다.
                int VID = newVertices[i];
                var VHelper = new EdVertexHelper(edMesh, VID);
                if (newVertexIDs.TryGetValue(VID, out Vector3 newPos))
                {
                    // Vertex 정보
                    VHelper.Pos += (newPos - VHelper.Pos) * newStrengths[i];
                }
            }

            return true;
        }
    }
}
