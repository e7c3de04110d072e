/*
 * The data pack of one bone's extra rigging data in version 1: each kind of IRiggingBoneExtraData
 * has its own pack, told apart by the union key; DataType names the extra data that Deserialize
 * fills.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [Union(0, typeof(RiggingEnvelopeDataPack))]
    [Union(1, typeof(RiggingAutoWeightDataPack))]
    [Union(2, typeof(RiggingIKDataPack))]
    [Union(3, typeof(RiggingPoseDataPack))]
    [Union(4, typeof(RiggingAavatarSkeletonExtraDataPack))]
    [Union(5, typeof(RiggingAavatarHumanBoneExtraDataPack))]
    public interface IRiggingBoneExtraDataPack
    {
        System.Type DataType { get; }
        void Serialize(IRiggingBoneExtraData boneExtraData);
        void Deserialize(ref IRiggingBoneExtraData boneExtraData);
    }
}
