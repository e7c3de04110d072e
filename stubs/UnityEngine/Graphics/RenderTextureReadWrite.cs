/* Stand-in for Unity's RenderTextureReadWrite: the colour space a render texture is read in. */
namespace UnityEngine
{
    public enum RenderTextureReadWrite
    {
        Default = 0,
        Linear = 1,
        sRGB = 2,
    }
}
