/* Stand-in for Unity's Space: whether Transform.Rotate and Translate work in world or local axes. */
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
