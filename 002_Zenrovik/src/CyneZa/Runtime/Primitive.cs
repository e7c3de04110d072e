/*
 * Constants of the mesh primitives (vertices, edges, loops, faces): InvalidID is the ID that
 * stands for "no element", the same -1 as EdBuilder.InvalidID.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public static class Primitive
    {
        public const int InvalidID = EdBuilder.InvalidID;
    }
}
