/* Stand-in for Unity's MeshFilter: the component that hands a renderer its mesh. */
namespace UnityEngine
{
    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh { get; set; }
    }
}
