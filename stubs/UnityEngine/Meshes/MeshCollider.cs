/* Stand-in for Unity's MeshCollider: a collider shaped by a mesh, here hit by the box around the mesh's bounds. */
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds => sharedMesh == null
            ? new Bounds(transform.position, Vector3.zero)
            : WorldBox(transform, sharedMesh.bounds.center, sharedMesh.bounds.size);
    }
}
