/*
 * Stand-in for Unity's SkinnedMeshRenderer: the renderer of a rigged mesh keeps the mesh, its
 * bones and root bone and its local bounds; nothing is drawn. Baking skins the mesh's positions and
 * normals by its bone weights and bind poses to where the bones are now, in the renderer's space.
 */
namespace UnityEngine
{
    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh { get; set; }
        public Transform rootBone { get; set; }
        public Transform[] bones { get; set; } = new Transform[0];
        public Bounds localBounds { get; set; }
        public bool updateWhenOffscreen { get; set; }

        public void BakeMesh(Mesh mesh)
        {
            mesh.Clear();
            if (sharedMesh == null)
                return;
            var vertices = sharedMesh.vertices;
            var normals = sharedMesh.normals;
            var weights = sharedMesh.boneWeights;
            var bindposes = sharedMesh.bindposes;
            if (weights.Length == vertices.Length && bindposes.Length > 0 && bones.Length >= bindposes.Length)
            {
                var skins = new Matrix4x4[bindposes.Length];
                for (int i = 0; i < skins.Length; i++)
                {
                    skins[i] = transform.worldToLocalMatrix * bones[i].localToWorldMatrix * bindposes[i];
                }
                for (int v = 0; v < vertices.Length; v++)
                {
                    var w = weights[v];
                    var skin = Blend(skins, w.boneIndex0, w.weight0, skins[0], 0f);
                    skin = Blend(skins, w.boneIndex1, w.weight1, skin, 1f);
                    skin = Blend(skins, w.boneIndex2, w.weight2, skin, 1f);
                    skin = Blend(skins, w.boneIndex3, w.weight3, skin, 1f);
                    vertices[v] = skin.MultiplyPoint3x4(vertices[v]);
                    if (v < normals.Length)
                        normals[v] = skin.MultiplyVector(normals[v]).normalized;
                }
            }
            mesh.vertices = vertices;
            mesh.normals = normals;
            mesh.uv = sharedMesh.uv;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int i = 0; i < sharedMesh.subMeshCount; i++)
            {
                mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
            }
        }

        /// <summary>sum * keep + skins[bone] * weight, element by element.</summary>
        private static Matrix4x4 Blend(Matrix4x4[] skins, int bone, float weight, Matrix4x4 sum, float keep)
        {
            var result = new Matrix4x4();
            for (int i = 0; i < 16; i++)
            {
                result[i] = sum[i] * keep + (weight > 0f ? skins[bone][i] * weight : 0f);
            }
            return result;
        }
    }
}
