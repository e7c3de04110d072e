/* Stand-in for Unity's BoneWeight1: one bone's index and weight for a vertex. */
using System;
using MessagePack;

namespace UnityEngine
{
    [Serializable]
    [MessagePackObject]
    public struct BoneWeight1
    {
        [Key(0)] public float weight;
        [Key(1)] public int boneIndex;
    }
}
