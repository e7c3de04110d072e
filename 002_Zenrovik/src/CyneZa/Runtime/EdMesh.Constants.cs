/*
 * The rest of EdMesh (its pools and operations are in EdMesh.cs): the ID that stands for "no
 * element", as in EdBuilder and Primitive.
 */
namespace Zenrovik.CyneZa.Runtime
{
    public partial class EdMesh
    {
        public const int InvalidID = EdBuilder.InvalidID;
    }
}
