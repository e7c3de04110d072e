/*
 * Packable copy of Unity's 2D vector with x and y keys, implicit conversions both ways, and array
 * converters.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public struct Vector2
    {
        [Key(0)] public float x;
        [Key(1)] public float y;

        /// <summary>
        /// The packer builds values through this constructor when reading.
        /// </summary>
        [SerializationConstructor]
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
        public Vector2(UnityEngine.Vector2 vector)
        {
            this.x = vector.x;
            this.y = vector.y;
        }

        public static implicit operator Vector2(UnityEngine.Vector2 v)
        {
            return new Vector2(v.x, v.y);
        }
        public static implicit operator UnityEngine.Vector2(Vector2 v)
        {
            return new UnityEngine.Vector2(v.x, v.y);
        }
        public static UnityEngine.Vector2[] Convert(Vector2[] v)
        {
            // Each element is converted by the implicit operator into a new array of the same
            // length; an empty input gives an empty array.
            var uv = new UnityEngine.Vector2[v.Length];
            for (int i = 0; i < uv.Length; ++i)
            {
                uv[i] = v[i];
            }
            return uv;
        }
        public static Vector2[] Convert(UnityEngine.Vector2[] v)
        {
            // Same element-wise copy, in the other direction.
            var uv = new Vector2[v.Length];
            for (int i = 0; i < uv.Length; ++i)
            {
                uv[i] = v[i];
            }
            return uv;
        }
    }
}
