/*
 * The Vector3 of the version-1 data packs: three floats under keys 0-2, converted to and from
 * UnityEngine.Vector3, one value or a whole array at a time.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct Vector3
    {
        /// <summary>
        /// Keys 0 to 2 hold x, y and z, the same layout as the version-0 Vector3.
        /// </summary>
        [Key(0)] public float x;
        [Key(1)] public float y;
        [Key(2)] public float z;

        [SerializationConstructor]
        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        /// <summary>
        /// Each component is copied as it is, in both directions.
        /// </summary>
        public static implicit operator Vector3(UnityEngine.Vector3 v)
        {
            return new Vector3(v.x, v.y, v.z);
        }
        public static implicit operator UnityEngine.Vector3(Vector3 v)
        {
            return new UnityEngine.Vector3(v.x, v.y, v.z);
        }
        /// <summary>
        /// Scales each component, so (1, -2, 0.5) * 4 gives (4, -8, 2).
        /// </summary>
        public static Vector3 operator *(Vector3 v, float d)
        {
            return new Vector3(v.x * d, v.y * d, v.z * d);
        }
        /// <summary>
        /// Builds a new array of the input length and converts each element through the implicit
        /// operator, so the input is left unchanged; an empty array gives an empty array.
        /// </summary>
        public static UnityEngine.Vector3[] Convert(Vector3[] v)
        {
            var array = new UnityEngine.Vector3[v.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                array[i] = v[i];
            }
            return array;
        }
        /// <summary>
        /// The packing direction of the same element-by-element conversion.
        /// </summary>
        public static Vector3[] Convert(UnityEngine.Vector3[] v)
        {
            var array = new Vector3[v.Length];
            for (int i = 0; i < array.Length; ++i)
            {
                array[i] = v[i];
            }
            return array;
        }
    }
}
