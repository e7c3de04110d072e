/* Stand-in for Unity's ComputeBufferType: how a GPU buffer is used. */
namespace UnityEngine
{
    public enum ComputeBufferType
    {
        Default = 0,
        Raw = 1,
        Append = 2,
        Counter = 4,
        IndirectArguments = 256,
    }
}
