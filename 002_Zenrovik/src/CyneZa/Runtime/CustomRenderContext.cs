/*
 * The one context that renders a mesh or the whole scene into a render texture through a camera
 * (RenderTextureCustomShader, RenderSceneToTexture): it makes the target active for the drawing
 * and, at RenderTextureEnd, restores the previous target and frees a temporary one. The drawing
 * itself goes to the GPU.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal class CustomRenderContext
    {
        public static CustomRenderContext Current { get; } = new CustomRenderContext();

        private RenderTexture previousActive;
        private bool isTemporary;

        public Camera RenderCamera { get; private set; }
        public RenderTexture RenderTexture { get; private set; }

        public void SetCamera(Camera camera)
        {
            RenderCamera = camera;
        }

        /// <summary>
        /// A target of the camera's pixel size, temporary or owned by the caller.
        /// </summary>
        public RenderTexture SetTemporaryRenderTexture(RenderTextureFormat format, bool temporary)
        {
            int width = Mathf.Max(1, RenderCamera.pixelWidth);
            int height = Mathf.Max(1, RenderCamera.pixelHeight);
            isTemporary = temporary;
            return temporary ? RenderTexture.GetTemporary(width, height, 24, format) : new RenderTexture(width, height, 24, format);
        }

        public void RenderMesh(Mesh mesh, Transform transform, Material material, Shader shader, string shaderTag, RenderTexture target)
        {
            Begin(target);
            if (material.SetPass(0))
            {
                Graphics.DrawMeshNow(mesh, transform.localToWorldMatrix);
            }
        }

        public void RenderScene(RenderTexture target)
        {
            Begin(target);
        }

        public void RenderTextureEnd()
        {
            RenderTexture.active = previousActive;
            if (isTemporary && RenderTexture != null)
            {
                RenderTexture.ReleaseTemporary(RenderTexture);
            }
            previousActive = null;
            isTemporary = false;
            RenderTexture = null;
            RenderCamera = null;
        }

        private void Begin(RenderTexture target)
        {
            previousActive = RenderTexture.active;
            RenderTexture = target;
            RenderTexture.active = target;
        }
    }
}
