/*
 * Stores a box for MessagePack as center and size, while keeping half-size extents in memory. Size
 * is derived: extents (1,2,3) gives size (2,4,6), and setting size halves it back into extents.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    
    [MessagePackObject(false)]
    public struct Bounds
    {
        [Key(0)]
        public Vector3 center { get; set; }
        [IgnoreMember]
        public Vector3 extents { get; set; }
        [Key(1)]
        public Vector3 size
        {
            get
            {
                return this.extents * 2f;
            }
            set
            {
                this.extents = value * 0.5f;
            }
        }

        [SerializationConstructor]
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }
    }
}
