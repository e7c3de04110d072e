/*
 * Maps each vertex of a target mesh onto a triangle of a skinned mesh's current posed shape and
 * hands that triangle's data to a callback. The skinned mesh is baked, and its positions and
 * normals are moved to world space. One plane is built per triangle. For each target vertex, a
 * triangle is chosen by rays cast both ways along the vertex normal within a range, or else by the
 * nearest point on any triangle. The triangle's corner data and the barycentric weights of the
 * chosen point are then passed to the callback.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime {
  public class MeshTransferUtil {
    /// <summary>
    /// Each array holds the three corners of the chosen triangle, or null when that channel is
    /// empty or no triangle was found; targetVertex is passed by ref so the callback can write into
    /// it.
    /// </summary>
    public delegate void Transfer(Vector3[] vertices, Vector3[] normals, Vector4[] tangents, Vector2[] uv, Color[] colors, BoneWeight[] boneWeights, int[] indices, Vector3 barycentric, ref EdVertexHelper targetVertex);

    /// <summary>
    /// targetTM maps target-mesh local space to world; range only bounds the raycast search, not
    /// the closest-point fallback.
    /// </summary>
    public static void MeshTransfer(SkinnedMeshRenderer skinnedMeshRenderer, EdMesh targetEdMesh, Matrix4x4 targetTM, Transfer transferCallback, float range, bool IsRaycast) {
      var mesh = new Mesh();
      skinnedMeshRenderer.BakeMesh(mesh);
      var skinnMatrix = skinnedMeshRenderer.transform.localToWorldMatrix;
      var vertices = (Vector3[])mesh.vertices.Clone();
      var normals = mesh.normals;
      var tangents = mesh.tangents;
      var uv = mesh.uv;
      var colors = mesh.colors;
      var triangles = mesh.triangles;
      // Bone weights come from the shared mesh and are read with the same vertex indices as the
      // baked triangles.
      var boneWeights = skinnedMeshRenderer.sharedMesh.boneWeights;
      // The temporary baked mesh is destroyed as soon as its arrays have been read, and those
      // arrays are used from here on.
      Object.DestroyImmediate(mesh);

      var itargetTM = targetTM;
      var targetInverseTM = targetTM.inverse;
      // This holds the renderer's local-to-world matrix, so the loop below moves baked positions
      // and normals into world space, the same space as worldPos.
      var itargetInverseTM = skinnMatrix;
      for (var i = 0; i < vertices.Length; i++) {
        vertices[i] = itargetInverseTM.MultiplyPoint(vertices[i]);
        if (i < normals.Length) normals[i] = itargetInverseTM.MultiplyVector(normals[i]);
      }

      // There is one plane per triangle at index i / 3; for example, 9 triangle indices give 3
      // planes, and the triangle starting at i = 6 uses plane 2.
      PlaneEx[] planes = new PlaneEx[triangles.Length / 3];
      for (var i = 0; i < triangles.Length; i += 3) {
        planes[i / 3] = new PlaneEx(vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
      }

      foreach (var ti in new VertexIter(targetEdMesh)) {
        var targetVertex = new EdVertexHelper(targetEdMesh, ti);

        var worldPos = itargetTM.MultiplyPoint(targetVertex.Pos);
        var triangleIndex = -1;

        Vector3 triangleHitPos = Vector3.zero;

        // range2 shrinks with each nearer hit and is shared by both ray passes, so the second pass
        // replaces a first-pass hit only when it is strictly closer; with range 0.1, a hit at 0.05
        // makes any later hit at 0.07 lose.
        var range2 = range;
        // Raycast
        if (IsRaycast) {
          {
            var worldNormal = itargetTM.MultiplyVector(targetVertex.GetVertexNormal());
            var ray = new Ray(worldPos, -worldNormal);
            for (var i = 0; i < triangles.Length; i += 3) {
              if (MathUtility.Rayhit(ray, vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]], out var dis)) {
                if (Mathf.Abs(dis) < range2) {
                  range2 = Mathf.Abs(dis);
                  triangleHitPos = ray.origin + ray.direction * dis;
                  triangleIndex = i / 3;
                }
              }
            }
          }
          {
            var worldNormal = itargetTM.MultiplyVector(targetVertex.GetVertexNormal());
            var ray = new Ray(worldPos, worldNormal);
            for (var i = 0; i < triangles.Length; i += 3) {
              if (MathUtility.Rayhit(ray, vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]], out var dis)) {
                if (Mathf.Abs(dis) < range2) {
                  range2 = Mathf.Abs(dis);
                  triangleHitPos = ray.origin + ray.direction * dis;
                  triangleIndex = i / 3;
                }
              }
            }
          }
        }

        // Closet Point To Plane
        if (triangleIndex == -1) {
          // The fallback runs when raycasting is off or found nothing within range; it has no
          // distance limit, so any mesh with at least one triangle yields a match.
          range2 = float.MaxValue;
          for (var i = 0; i < triangles.Length; i += 3) {
            // The point is projected onto the triangle's plane, then FindClosestPosOnTriangle is
            // applied with the triangle's corners, and the nearest result wins.
            var pos = MathUtility.FindClosestPosOnTriangle(planes[i / 3].ClosestOnPlane(worldPos), vertices[triangles[i]], vertices[triangles[i + 1]], vertices[triangles[i + 2]]);
            var dis = Vector3.Distance(pos, worldPos);
            if (dis < range2) {
              range2 = dis;
              triangleHitPos = pos;
              triangleIndex = i / 3;
            }

          }
        }

        if (triangleIndex != -1) {
          var targetIndices = new int[] { triangles[triangleIndex * 3], triangles[triangleIndex * 3 + 1], triangles[triangleIndex * 3 + 2] };

          Vector3[] targetVertices = null;
          Vector3[] targetNormals = null;
          Vector4[] targetTangents = null;
          Vector2[] targetUVs = null;
          Color[] targetColors = null;
          BoneWeight[] targetBoneweights = null;

          // The corners are kept in world space, like triangleHitPos, so the barycentric weights
          // are computed in a single space.
          Vector3[] barycenterVertices = new Vector3[] { vertices[targetIndices[0]], vertices[targetIndices[1]], vertices[targetIndices[2]] };

          if (vertices != null) {
            // targetInverseTM brings world positions and normals back into the target mesh's local
            // space; tangents, UVs and colors below are copied without any matrix.
            targetVertices = new Vector3[] { targetInverseTM.MultiplyPoint(vertices[targetIndices[0]]), targetInverseTM.MultiplyPoint(vertices[targetIndices[1]]), targetInverseTM.MultiplyPoint(vertices[targetIndices[2]]) };
          }

          // Empty optional channels stay null, so the callback must accept a null for any of them.
          if (normals != null && normals.Length > 0) {
            targetNormals = new Vector3[] { targetInverseTM.MultiplyVector(normals[targetIndices[0]]), targetInverseTM.MultiplyVector(normals[targetIndices[1]]), targetInverseTM.MultiplyVector(normals[targetIndices[2]]) };
          }

          if (tangents != null && tangents.Length > 0) {
            targetTangents = new Vector4[] { tangents[targetIndices[0]], tangents[targetIndices[1]], tangents[targetIndices[2]] };
          }

          if (uv != null && uv.Length > 0) {
            targetUVs = new Vector2[] { uv[targetIndices[0]], uv[targetIndices[1]], uv[targetIndices[2]] };
          }

          if (colors != null && colors.Length > 0) {
            targetColors = new Color[] { colors[targetIndices[0]], colors[targetIndices[1]], colors[targetIndices[2]] };
          }

          if (boneWeights != null && boneWeights.Length > 0) {
            targetBoneweights = new BoneWeight[] { boneWeights[targetIndices[0]], boneWeights[targetIndices[1]], boneWeights[targetIndices[2]] };
          }

          transferCallback(targetVertices, targetNormals, targetTangents, targetUVs, targetColors, targetBoneweights, targetIndices, MathUtility.GetBarycentricCoords(triangleHitPos, barycenterVertices), ref targetVertex);
        }
        else {
          // This is reached only when no triangle was chosen, as with a mesh that has no
          // triangles, so the callback receives all nulls and a zero barycentric vector.
          transferCallback(null, null, null, null, null, null, null, Vector3.zero, ref targetVertex);
        }
      }
    }

  }
}
