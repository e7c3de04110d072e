/*
 * Stand-in for Unity's SystemInfo: the capabilities of the graphics device. There is no GPU here,
 * so compute shaders are reported as unsupported and the project takes its CPU paths.
 */
namespace UnityEngine
{
    public static class SystemInfo
    {
        public static bool supportsComputeShaders => false;

        public static bool SupportsRenderTextureFormat(RenderTextureFormat format) => true;

        public static bool SupportsTextureFormat(TextureFormat format) => true;

        public static bool IsFormatSupported(Experimental.Rendering.GraphicsFormat format, Experimental.Rendering.FormatUsage usage) => true;
    }
}
