/*
 * Serializes an FFD cage by delegating both directions to an EdMeshDataPack, stored at key 0,
 * applied to the cage's own EdMesh.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public struct FFDCageMeshDataPack
    {
        [Key(0)]
        public EdMeshDataPack edMesh;

        public void Serialize(FFDCageMesh cageMesh)
            => edMesh.Serialize(cageMesh.GetEdMesh());

        public void Deserialize(FFDCageMesh cageMesh)
            => edMesh.Deserialize(cageMesh.GetEdMesh());
    }
}
