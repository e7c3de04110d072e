/* Stand-in for Unity's RenderTextureFormat: the pixel format of a render texture. */
namespace UnityEngine
{
    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
        ARGBFloat = 11,
        R8 = 16,
        BGRA32 = 20,
    }
}
