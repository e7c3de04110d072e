/* Stand-in for UnityEngine.Experimental.Rendering.GraphicsFormat: a texture's pixel format. */
namespace UnityEngine.Experimental.Rendering
{
    public enum GraphicsFormat
    {
        None = 0,
        R8_SRGB = 1,
        R8_UNorm = 5,
        B8G8R8A8_SRGB = 58,
        R32G32B32A32_SFloat = 52,
    }
}
