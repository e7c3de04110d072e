/*
 * A two-float vector that MessagePack writes as keys 0 and 1. It converts implicitly to and from
 * Unity's Vector2, either singly or as whole arrays.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct Vector2
    {
        [Key(0)]
        public float x;
        [Key(1)]
        public float y;

        /// <summary>
        /// Marks this constructor for MessagePack to use when it rebuilds a value from x and y.
        /// </summary>
        [SerializationConstructor]
        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public Vector2(UnityEngine.Vector2 vector)
        {
            x = vector.x;
            y = vector.y;
        }

        public static implicit operator Vector2(UnityEngine.Vector2 v)
        {
            return new Vector2(v.x, v.y);
        }

        public static implicit operator UnityEngine.Vector2(Vector2 v)
        {
            return new UnityEngine.Vector2(v.x, v.y);
        }

        /// <summary>
        /// Builds a new array of the same length and converts each element through the implicit
        /// operator. An empty input gives an empty array, and a null one throws on Length.
        /// </summary>
        public static UnityEngine.Vector2[] Convert(Vector2[] v)
        {
            UnityEngine.Vector2[] array = new UnityEngine.Vector2[v.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = v[i];
            }
            return array;
        }

        public static Vector2[] Convert(UnityEngine.Vector2[] v)
        {
            Vector2[] array = new Vector2[v.Length];
            for (int i = 0; i < array.Length; i++)
            {
                array[i] = v[i];
            }
            return array;
        }
    }
}
