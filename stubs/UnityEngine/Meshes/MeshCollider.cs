/* Stand-in for Unity's MeshCollider: a collider shaped by a mesh, here hit by the world box around the mesh's bounds. */
namespace UnityEngine
{
    public class MeshCollider : Collider
    {
        public Mesh sharedMesh { get; set; }

        public override Bounds bounds
        {
            get
            {
                Matrix4x4 m = transform.localToWorldMatrix;
                Bounds local = sharedMesh != null ? sharedMesh.bounds : new Bounds();
                Bounds b = new Bounds(m.MultiplyPoint3x4(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? local.min.x : local.max.x, (i & 2) == 0 ? local.min.y : local.max.y, (i & 4) == 0 ? local.min.z : local.max.z);
                    b.Encapsulate(m.MultiplyPoint3x4(corner));
                }
                return b;
            }
        }
    }
}
