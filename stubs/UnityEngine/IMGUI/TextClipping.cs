/* Stand-in for Unity's TextClipping. */
namespace UnityEngine
{
    public enum TextClipping
    {
        Overflow = 0,
        Clip = 1,
    }
}
