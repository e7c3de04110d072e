/*
 * Stand-in for Unity.Collections.Allocator, the lifetime of native memory. The project imports the
 * namespace but allocates nothing through it.
 */
namespace Unity.Collections
{
    public enum Allocator
    {
        Invalid = 0,
        None = 1,
        Temp = 2,
        TempJob = 3,
        Persistent = 4,
    }
}
