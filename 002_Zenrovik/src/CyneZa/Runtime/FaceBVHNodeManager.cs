/*
 * Builds a bounding volume hierarchy over the live faces of an EdMesh and answers ray hits on
 * single faces for selection. Build computes each face's bounds in parallel and passes them with
 * the face IDs to the base Build. RayHit tests a candidate face exactly. Unless back faces are
 * allowed, it keeps the hit only if some triangle of the face points against the ray. Later
 * queries read the mesh stored by Build.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Face based BVHNodeManager
    /// </summary>
    public class FaceBVHNodeManager : BVHNodeManager
    {
        public override void Build(EdMesh edMesh)
        {
            // Stored before the empty check, so queries see this mesh even when it has no faces
            // and no hierarchy is built.
            base.edMesh = edMesh;
            var validFaceList = new FaceIter(edMesh).ToArray();
            var bounds = new Bounds[validFaceList.Length];
            if (validFaceList.Length == 0)
            {
                return;
            }

            // Each partition writes only its own slots of bounds, so the workers need no locking.
            UMXParallel.ForEach(Partitioner.Create(0, validFaceList.Length), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    var faceID = validFaceList[i];
                    bounds[i] = CalcFaceBound(edMesh, faceID);
                }
            });

            // Above 2048 faces the third argument grows in powers of two:
            // 2^floor(log2(count/1024)) with integer division, so 3000 faces give 2 and 5000 give
            // 4; smaller meshes use 1.
            if (bounds.Length > 2048)
            {
                var bvhDepth = (int)Mathf.Pow(2, Mathf.FloorToInt(Mathf.Log(bounds.Length / 1024, 2)));
                Build(bounds, validFaceList.ToArray(), bvhDepth, 12);
            }
            else
            {
                Build(bounds, validFaceList.ToArray(), 1, 12);
            }
        }

        public override List<Vector3> GetVerticesPos(int faceID)
        {
            var vertices = new List<Vector3>();
            foreach (var vid in new FaceVertexIter(edMesh, faceID, false))
            {
                vertices.Add(edMesh.VertexPool.GetPos(vid));
            }
            return vertices;
        }

        public override bool RayHit(Camera sceneCamera, Transform tm, int faceID, Ray ray, bool backfaceSelect, out float dist)
        {
            var face = new EdFaceHelper(edMesh, faceID);
            // A dead face is rejected with dist 0 before its geometry is read.
            if (!edMesh.FacePool.IsAlive(faceID))
            {
                dist = 0;
                return false;
            }

            float tmpDist;
            if (UMXUtility.RayhitToFace(edMesh, faceID, ray, out tmpDist))
            {
                // With backfaceSelect the exact hit is accepted as is; otherwise it must also pass
                // the facing test. Every rejection reports dist 0.
                if (!backfaceSelect)
                {
                    if (IsFaceVisibleFromCamera(ray, edMesh, faceID))
                    {
                        dist = tmpDist;
                        return true;
                    }
                    else
                    {
                        dist = 0;
                        return false;
                    }
                }
                else
                {
                    dist = tmpDist;
                    return true;
                }
            }
            dist = 0;
            return false;
        }

        private bool IsFaceVisibleFromCamera(Ray ray, EdMesh edMesh, int faceID)
        {
            // The face counts as facing the ray if any triangle of its cached triangulation has a
            // plane normal with a negative dot product against the ray direction. A face with no
            // triangles never does. idx receives loop IDs, which are turned into vertex positions
            // through the loop pool.
            var triCount = edMesh.MeshCache.GetTriangleCount(edMesh, faceID);
            if (triCount == 0)
            {
                return false;
            }
            int[] idx = new int[3];
            for (int i = 0; i < triCount; i++)
            {
                edMesh.MeshCache.GetTriangeIndexRange(faceID, i, ref idx, 0);
                PlaneEx plane = new PlaneEx(edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(idx[0])),
                                edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(idx[1])),
                                edMesh.VertexPool.GetPos(edMesh.LoopPool.GetVertexID(idx[2])));
                if (Vector3.Dot(ray.direction, plane.Normal) < 0)
                {
                    return true;
                }
            }
            return false;
        }

        private Bounds CalcFaceBound(EdMesh edMesh, int faceID)
        {
            var face = new EdFaceHelper(edMesh, faceID);
            // Converts the face's stored bound box into Unity Bounds from its center and size.
            return new Bounds(face.BoundBox.GetCenter(), face.BoundBox.GetSize());
        }
    }
}
