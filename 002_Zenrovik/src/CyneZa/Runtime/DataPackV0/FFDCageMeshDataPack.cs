/*
 * Saves and restores a cage mesh by passing the editable mesh it exposes to EdMeshDataPack. It
 * holds no data of its own.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    
    [MessagePackObject(false)]
    public struct FFDCageMeshDataPack
    {
        [Key(0)]
        public EdMeshDataPack edMesh;

        public void Serialize(FFDCageMesh cageMesh)
        {
            this.edMesh.Serialize(cageMesh.GetEdMesh());
        }

        public void Deserialize(FFDCageMesh cageMesh)
        {
            this.edMesh.Deserialize(cageMesh.GetEdMesh());
        }
    }
}
