/* Stand-in for Unity's Vector3Int: a 3D vector of integers. */
using System;
using MessagePack;

namespace UnityEngine
{
    [Serializable]
    [MessagePackObject]
    public struct Vector3Int : IEquatable<Vector3Int>
    {
        [Key(0)] public int x;
        [Key(1)] public int y;
        [Key(2)] public int z;

        /// <summary>
        /// Unity's Vector3Int also has an indexer, zero, one and arithmetic; this stub lacks them.
        /// </summary>
        public Vector3Int(int x, int y, int z) { this.x = x; this.y = y; this.z = z; }

        public static bool operator ==(Vector3Int lhs, Vector3Int rhs) => lhs.x == rhs.x && lhs.y == rhs.y && lhs.z == rhs.z;
        public static bool operator !=(Vector3Int lhs, Vector3Int rhs) => !(lhs == rhs);

        public bool Equals(Vector3Int other) => this == other;
        public override bool Equals(object other) => other is Vector3Int v && this == v;
        public override int GetHashCode() => x.GetHashCode() ^ (y.GetHashCode() << 4) ^ (z.GetHashCode() >> 28) ^ (z.GetHashCode() << 2);

        public override string ToString() => $"({x}, {y}, {z})";
    }
}
