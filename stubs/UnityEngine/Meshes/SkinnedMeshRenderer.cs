/*
 * Stand-in for Unity's SkinnedMeshRenderer: the renderer of a rigged mesh keeps the mesh, its
 * bones and root bone and its local bounds; nothing is skinned or drawn, so baking copies the mesh
 * as it is.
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
            mesh.vertices = sharedMesh.vertices;
            mesh.normals = sharedMesh.normals;
            mesh.uv = sharedMesh.uv;
            mesh.subMeshCount = sharedMesh.subMeshCount;
            for (int i = 0; i < sharedMesh.subMeshCount; i++)
            {
                mesh.SetTriangles(sharedMesh.GetTriangles(i), i);
            }
        }
    }
}
