/*
 * The Quaternion of the version-0 data packs: four floats under keys 0-3, converted to and from
 * UnityEngine.Quaternion.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;

    /// <summary>
    /// Integer keys put the fields in key order: x, y, z, w.
    /// </summary>
    [MessagePackObject(false)]
    public struct Quaternion
    {
        [Key(0)]
        public float x;
        [Key(1)]
        public float y;
        [Key(2)]
        public float z;
        [Key(3)]
        public float w;

        /// <summary>
        /// The deserializer builds the struct through this constructor, with its parameters in the
        /// same order as the keys.
        /// </summary>
        [SerializationConstructor]
        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        /// <summary>
        /// Components are copied one to one in both directions with no normalization, so a non-unit
        /// quaternion stays non-unit.
        /// </summary>
        public static implicit operator Quaternion(UnityEngine.Quaternion q)
        {
            return new Quaternion(q.x, q.y, q.z, q.w);
        }

        public static implicit operator UnityEngine.Quaternion(Quaternion q)
        {
            return new UnityEngine.Quaternion(q.x, q.y, q.z, q.w);
        }
    }
}
