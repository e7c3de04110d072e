/*
 * Copies a transform's position, rotation and scale into MessagePack fields and back, assigning
 * each field directly in both directions.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    
    [MessagePackObject(false)]
    public struct UMXTRSDataPack
    {
        [Key(0)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 position;
        [Key(1)]
        public Quaternion rotation;
        [Key(2)]
        public Zenrovik.CyneZa.Runtime.DataPackV0.Vector3 scale;

        public void Serialize(UMXTRS umxTRSData)
        {
            position = umxTRSData.position;
            rotation = umxTRSData.rotation;
            scale = umxTRSData.scale;
        }

        /// <summary>
        /// Takes a ref parameter so the writes land in the caller's UMXTRS even when it is a value
        /// type.
        /// </summary>
        public void Deserialize(ref UMXTRS umxTRSData)
        {
            umxTRSData.position = position;
            umxTRSData.rotation = rotation;
            umxTRSData.scale = scale;
        }
    }
}
