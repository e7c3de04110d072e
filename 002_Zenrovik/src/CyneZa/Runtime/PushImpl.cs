/*
 * Moves every vertex of a mesh along its normal into an output mesh, and builds quad strips
 * between two rows of border vertices. Push reads positions from the input mesh, writes them into
 * the output mesh's position array and then refreshes loop positions and UVs. CreateBorderFace
 * makes one quad per segment and calls InheritFace on it with the parent face.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    static class PushImpl
    {

        public static EdMesh Push(EdMesh inEdMesh, EdMesh outEdMesh, EdBuildHint hint, float pushValue)
        {
            // With no vertices or no faces, the output is a plain copy of the input.
            if (inEdMesh.VertexPool.GetAliveElemCount() == 0 || inEdMesh.FacePool.GetAliveElemCount() == 0)
            {
                inEdMesh.Clone(outEdMesh, false);
                return outEdMesh;
            }

            // Topology is cloned only when Indices is set; otherwise outEdMesh must already have
            // the same vertex ids as inEdMesh.
            if ((hint & EdBuildHint.Indices) == EdBuildHint.Indices)
            {
                inEdMesh.Clone(outEdMesh, false);
                outEdMesh.DisableBoneWeights();
            }

            Vector3[] inPosArray = inEdMesh.VertexPool.Positions;
            Vector3[] outPosArray = outEdMesh.VertexPool.Positions;


            VertexIter vertexIter = new VertexIter(inEdMesh);
            foreach (var vt in vertexIter)
            {
                EdVertexHelper vertexHelper = new EdVertexHelper(inEdMesh, vt);
                Vector3 normal = vertexHelper.GetVertexNormal();
                // A short normal is logged but still used.
                if (normal.magnitude < 0.2f)
                {
                    Debug.LogWarning($"{vt} is normal error");
                }
                // Example: position (1, 0, 0), normal (0, 1, 0) and pushValue 0.5 give (1, 0.5,
                // 0).
                outPosArray[vt] = inPosArray[vt] + normal * pushValue;
            }
            outEdMesh.UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);

            return outEdMesh;
        }

        public static void CreateBorderFace(EdMesh outEdMesh, int segments, EdFaceHelper parentFace, int[] borderVertex0, int[] borderVertex1)
        {
            int[] cornerVertix = new int[4];
            // Both border arrays need segments + 1 entries; quad i is v0[i], v1[i], v1[i+1],
            // v0[i+1], so segments 2 makes two quads that share the middle pair.
            for (int i = 0; i < segments; i++)
            {
                cornerVertix[0] = borderVertex0[i];
                cornerVertix[1] = borderVertex1[i];
                cornerVertix[2] = borderVertex1[i + 1];
                cornerVertix[3] = borderVertex0[i + 1];
                int faceID = outEdMesh.CreateFace(cornerVertix, null);
                EdFaceHelper faceHelper = new EdFaceHelper(outEdMesh, faceID);
                faceHelper.InheritFace(parentFace);
            }
        }
    }

}
