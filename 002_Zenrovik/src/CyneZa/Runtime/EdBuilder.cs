/*
 * Shared constants of the mesh builders: the ID that stands for "no element" in every pool
 * (a loop with no next loop, an edge with no vertex, a command that has not made its face yet).
 */
namespace Zenrovik.CyneZa.Runtime
{
    public static class EdBuilder
    {
        public const int InvalidID = -1;
    }
}
