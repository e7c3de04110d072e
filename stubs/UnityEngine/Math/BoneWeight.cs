/* Stand-in for Unity's BoneWeight: up to four bone indices and their weights for one vertex. */
using System;
using MessagePack;

namespace UnityEngine
{
    /// <summary>
    /// Holds four bone indices and weights per vertex, compared field by field; the MessagePack
    /// keys fix the serialized field order.
    /// </summary>
    [Serializable]
    [MessagePackObject]
    public struct BoneWeight : IEquatable<BoneWeight>
    {
        [Key(0)] public float weight0;
        [Key(1)] public float weight1;
        [Key(2)] public float weight2;
        [Key(3)] public float weight3;
        [Key(4)] public int boneIndex0;
        [Key(5)] public int boneIndex1;
        [Key(6)] public int boneIndex2;
        [Key(7)] public int boneIndex3;

        public static bool operator ==(BoneWeight lhs, BoneWeight rhs) =>
            lhs.boneIndex0 == rhs.boneIndex0 && lhs.boneIndex1 == rhs.boneIndex1 && lhs.boneIndex2 == rhs.boneIndex2 && lhs.boneIndex3 == rhs.boneIndex3
            && lhs.weight0 == rhs.weight0 && lhs.weight1 == rhs.weight1 && lhs.weight2 == rhs.weight2 && lhs.weight3 == rhs.weight3;
        public static bool operator !=(BoneWeight lhs, BoneWeight rhs) => !(lhs == rhs);

        public bool Equals(BoneWeight other) => this == other;
        public override bool Equals(object other) => other is BoneWeight b && this == b;
        public override int GetHashCode() => boneIndex0.GetHashCode() ^ (boneIndex1.GetHashCode() << 2) ^ (boneIndex2.GetHashCode() >> 2) ^ (boneIndex3.GetHashCode() >> 1)
            ^ (weight0.GetHashCode() << 5) ^ (weight1.GetHashCode() << 4) ^ (weight2.GetHashCode() >> 4) ^ (weight3.GetHashCode() >> 3);
    }
}
