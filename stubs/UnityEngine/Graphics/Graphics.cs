/* Stand-in for Unity's Graphics: draws and copies on the GPU, which do nothing here. */
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest)
        {
        }

        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
        {
        }

        public static void SetRenderTarget(RenderTexture rt)
        {
            RenderTexture.active = rt;
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix)
        {
        }

        public static void DrawMeshNow(Mesh mesh, Matrix4x4 matrix, int materialIndex)
        {
        }
    }
}
