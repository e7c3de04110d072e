/*
 * Builds a picking tree over vertices that belong to no face, and tests hits against them in
 * screen space. Build filters out those vertices and gives each one a fixed cube of size 10 around
 * its position, computed in parallel. It then hands the bounds and IDs to the base class builder.
 * RayHit accepts a vertex when it lies within 10 screen pixels of the ray origin.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;


namespace Zenrovik.CyneZa.Runtime
{
    public class VertexBVHNodeManager : BVHNodeManager
    {
        public override void Build(EdMesh edMesh)
        {
            // Stored before the early return, because GetVerticesPos and RayHit read vertex
            // positions from it.
            this.edMesh = edMesh;

            int[] vertexIds = new VertexIter(edMesh).ToArray();
            int[] noneEdgeVertexIter = vertexIds.Where(x =>
            {
                EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, x);
                vertexHelper.FindAllFaceIDs(out var faceIDs);
                return faceIDs.Count == 0; // 면의 집합에 해당 VERTEX 가 0개이면 면에 관련없는 EDGE에 연결된 VERTEX임
            }).ToArray();



            Bounds[] bounds = new Bounds[noneEdgeVertexIter.Length];
            // When there are no faceless vertices, the method returns before any tree is built.
            if (noneEdgeVertexIter.Length == 0) return;

            // Each range writes only its own slots of bounds, so the parallel loop needs no
            // locking.
            UMXParallel.ForEach(Partitioner.Create(0, noneEdgeVertexIter.Length), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    int limit_index = noneEdgeVertexIter[i];
                    bounds[i] = CalcVertexBound(edMesh, limit_index);
                }
            });


            if (bounds.Length > 2048)
            {
                // The integer division runs first. 5000 bounds give 5000/1024 = 4 and a leaf size
                // of 2^2 = 4, while 3000 bounds give 2 and a leaf size of 2.
                int minLeafSize = (int)Mathf.Pow(2f, Mathf.FloorToInt(Mathf.Log(bounds.Length / 1024, 2f)));
                Build(bounds, noneEdgeVertexIter.ToArray(), minLeafSize, 12);
            }
            else
            {
                Build(bounds, noneEdgeVertexIter.ToArray(), 1, 12);
            }
        }
        public override List<Vector3> GetVerticesPos(int vertexID)
        {
            return new List<Vector3> { edMesh.VertexPool.GetPos(vertexID) };
        }
        public override bool RayHit(Camera sceneCamera, Transform tm, int vertexID, Ray ray, bool backfaceSelect, out float dist)
        {
            // Both points are projected to screen coordinates, and Vector2.Distance drops the
            // depth component. So dist is a pixel distance, not a distance along the ray.
            Vector3 origin = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(ray.origin));
            Vector3 target = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edMesh.VertexPool.GetPos(vertexID)));

            float val = Vector2.Distance(origin, target);
            if (val < 10f)
            {
                dist = val;
                return true;
            }
            else
            {
                dist = 0;
                return false;
            }

        }
        private bool IsFaceBlocking(Camera sceneCamera, Transform tm, Ray ray, EdMesh edMesh, bool cameraBasedSelect, bool backfaceSelect, HashSet<int> faceIDs)
        {
            if (edMesh.PickFaceID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out var faceID))
            {
                EdFaceHelper faceHelper = new EdFaceHelper(edMesh, faceID);
                // True when the face picked by the ray faces against the ray and is not one of the
                // given faces.
                if (Vector3.Dot(ray.direction, faceHelper.Plane.Normal) < 0f && !faceIDs.Contains(faceID)) return true;
            }

            return false;
        }
        private bool IsVertexVisibleFromCamera(EdMesh edMesh, HashSet<int> faceIDs, Vector3 localCameraPos)
        {
            bool visible = false;
            foreach (var id in faceIDs)
            {
                EdFaceHelper faceHelper = new EdFaceHelper(edMesh, id);
                // Counts as visible as soon as the camera lies on or in front of the plane of any
                // given face, measured from that face's average position.
                if (Vector3.Dot(faceHelper.Plane.Normal, localCameraPos - faceHelper.AveragePos()) >= 0f)
                {
                    return true;
                }
            }

            return visible;
        }
        private Bounds CalcVertexBound(EdMesh edMesh, int vertexID)
        {
            return new Bounds(edMesh.VertexPool.GetPos(vertexID), Vector3.one * 10f);
        }
    }
}
