/* Stand-in for UnityEngine.Rendering.IndexFormat: the width of a mesh's index buffer. */
namespace UnityEngine.Rendering
{
    public enum IndexFormat
    {
        UInt16 = 0,
        UInt32 = 1,
    }
}
