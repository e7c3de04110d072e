/*
 * Packs a box as its center and full size, while only the half-size extents is held in memory.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct Bounds
    {
        [Key(0)] public Vector3 center { get; set; }
        [IgnoreMember] public Vector3 extents { get; set; }
        [Key(1)] public Vector3 size
        {
            // Extents (1, 2, 3) reads as size (2, 4, 6).
            get { return extents*2f; }
            set { extents = value * 0.5f; }
        }

        [SerializationConstructor]
        public Bounds(Vector3 center, Vector3 size)
        {
            this.center = center;
            this.extents = size * 0.5f;
        }
    }
}
