/*
 * Builds a bounding-volume hierarchy over the mesh edges that belong to no face, and tests those
 * edges against a picking ray in screen space. Build filters the edges, computes one padded box
 * per edge in parallel and passes the boxes with their edge IDs to the base builder.
 * GetVerticesPos and RayHit read the edMesh field that Build stores, so Build must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class EdgeBVHNodeManager : BVHNodeManager
    {
        public override void Build(EdMesh edMesh)
        {
            this.edMesh = edMesh;

            int[]   edgeIters           = new EdgeIter(edMesh).ToArray();
            // Only edges with no radial faces are kept, so any edge that borders a face never
            // enters this hierarchy.
            int[]   noneFaceEdgeIter    = edgeIters.Where(x => new RadialFaceIter(edMesh, x).Count() == 0).ToArray();
            Bounds[] bounds             = new Bounds[noneFaceEdgeIter.Length];

            // With no such edges the method returns before the base Build, although edMesh is
            // already stored.
            if(noneFaceEdgeIter.Length == 0)
            {
                return;
            }

            // Each range of indices belongs to one worker and each slot of bounds is written once,
            // so no locking is needed. The shared index keeps bounds[i] paired with
            // noneFaceEdgeIter[i].
            UMXParallel.ForEach(Partitioner.Create(0, noneFaceEdgeIter.Length), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    int edgeID          = noneFaceEdgeIter[i];
                    bounds[i]           = CalcEdgeBound(edMesh, edgeID);
                }
            });

            if ( bounds.Length > 2048)
            {
                // Integer division runs before the logarithm: 5000 boxes give 5000/1024 = 4, log2
                // 4 = 2 and a hint of 4, while 3000 boxes give 3000/1024 = 2 and a hint of 2.
                int searchNumHint = (int)Mathf.Pow(2, Mathf.FloorToInt(Mathf.Log((bounds.Length / 1024), 2)));
                
                Build(bounds, noneFaceEdgeIter.ToArray(), searchNumHint, 12);
                return;
            }
            
            Build(bounds, noneFaceEdgeIter.ToArray(), 1, 12);
        }

        public override List<Vector3> GetVerticesPos(int edgeID)
        {
            List<Vector3>   verticiesPosList    = new List<Vector3>();
            EdEdgeHelper    edgeHelper          = new EdEdgeHelper(edMesh, edgeID);
            verticiesPosList.Add(edMesh.VertexPool.GetPos(edgeHelper.V0ID));
            verticiesPosList.Add(edMesh.VertexPool.GetPos(edgeHelper.V1ID));

            return verticiesPosList;
        }

        public override bool RayHit(Camera sceneCamera, Transform tm, int edgeID, Ray ray, bool backfaceSelect, out float dist)
        {
            // The ray origin is in the object's local space, so it goes through localToWorldMatrix
            // and then to screen pixels. Dropping z makes the whole test 2D.
            Vector3 rayOriginScreen = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(ray.origin));
            rayOriginScreen.z = 0;

            EdEdgeHelper edgeHelper = new EdEdgeHelper(edMesh, edgeID);
            Vector3     sceneV0     = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edgeHelper.V0Pos));
            Vector3     sceneV1     = sceneCamera.WorldToScreenPoint(tm.localToWorldMatrix.MultiplyPoint(edgeHelper.V1Pos));
            sceneV0.z = 0; sceneV1.z = 0;

            Vector3 edgeDir = sceneV1 - sceneV0;
            Vector3 rayDir  = rayOriginScreen - sceneV0;

            float cosValue = Vector2.Dot(edgeDir, rayDir);
            float edgeDirLength = edgeDir.sqrMagnitude;

            // This is t, where the origin projects along the edge. For v0 (0,0), v1 (100,0) and
            // origin (50,5), t = 5000/10000 = 0.5. A zero-length screen edge gives 0/0 = NaN,
            // which fails both comparisons and reports no hit.
            float projectLength = cosValue / edgeDirLength;
            // The strict bounds leave out the endpoints themselves.
            if (projectLength > 0 && projectLength < 1)
            {
                Vector3 projectPt = sceneV0 + (projectLength * edgeDir );
                float   distance  = Vector2.Distance(rayOriginScreen, projectPt);

                // The threshold is 10 screen pixels. In the example above the projected point is
                // (50,0) and the distance is 5, so the edge is hit with dist 5.
                if (distance < 10.0f)
                {
                    dist = distance;
                    return true;
                }
            }

            dist = 0.0f;
            return false;
        }


        /// <summary>
        /// Picks a face along the ray. It counts as blocking only when its normal points against
        /// the ray direction and its ID is not in faceIDs.
        /// </summary>
        private  bool IsFaceBlocking(Camera sceneCamera, Transform tm, Ray ray, EdMesh edMesh, bool cameraBasedSelect, bool backfaceSelect, HashSet<int> faceIDs)
        {
            int faceID;
            if (  edMesh.PickFaceID(sceneCamera, tm, ray, cameraBasedSelect, backfaceSelect, out faceID) )
            {
                EdFaceHelper    faceHelper  = new EdFaceHelper(edMesh, faceID);

                if (Vector3.Dot(ray.direction, faceHelper.Plane.Normal) < 0 )
                {
                    if ( !faceIDs.Contains(faceID) )
                    {
                        return true;
                    }
                }                
            }

            return false;
        }

        /// <summary>
        /// Returns false once a face in faceIDs has no cached triangles, or when the set is empty.
        /// Returns true on the first triangle whose normal faces against the ray.
        /// </summary>
        private bool IsEdgeVisibleFromCamera(Ray ray, EdMesh edMesh, HashSet<int> faceIDs)
        {
            foreach (int faceID in faceIDs)
            {
                int triangleCount   = edMesh.MeshCache.GetTriangleCount(edMesh, faceID);
                if (triangleCount == 0)
                {
                    return false;
                }

                int[] triangleIndicies = new int[3];

                for (int triangleNum = 0; triangleNum < triangleCount; triangleNum++)
                {
                    edMesh.MeshCache.GetTriangeIndexRange(faceID, triangleNum, ref triangleIndicies);

                    PlaneEx plane = new PlaneEx(edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(triangleIndicies[0])),
                                                edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(triangleIndicies[1])),
                                                edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(triangleIndicies[2]))
                                               );

                    if ( Vector3.Dot(ray.direction, plane.Normal) < 0 )
                    {
                        return true;
                    }
                }
            }

            return false;
        }


        private Bounds CalcEdgeBound(EdMesh edMesh, int edgeID)
        {
            EdEdgeHelper edEdgeHelper   = new EdEdgeHelper(edMesh, edgeID);
            // The box starts centred on V0 with size 10 per axis, which gives 5 units of padding
            // around V0. It then grows just enough to include V1, so V1 gets no padding.
            Bounds       bounds         = new Bounds(edMesh.VertexPool.GetPos(edEdgeHelper.V0ID), Vector3.one * 10);
            bounds.Encapsulate(edMesh.VertexPool.GetPos(edEdgeHelper.V1ID));

            return bounds;
        }
    }
}
