/*
 * Packs a bone's pose extra data, which is a list of slots and a list of Vector3 transforms, as
 * arrays; DataType names PoseBoneExtraData as the data it handles.
 */
using System;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public class RiggingPoseDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)] public int[] slot;
        [Key(1)] public UnityEngine.Vector3[] transform;

        [IgnoreMember]
        public Type DataType => typeof(PoseBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            PoseBoneExtraData poseBoneExtraData = (PoseBoneExtraData)boneExtraData;
            this.slot = poseBoneExtraData.slot.ToArray();
            this.transform = poseBoneExtraData.transform.ToArray();
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            PoseBoneExtraData poseBoneExtraData = (PoseBoneExtraData)boneExtraData;
            // The existing lists are cleared and refilled in place rather than replaced, so other
            // references to them see the restored values.
            poseBoneExtraData.slot.Clear();
            poseBoneExtraData.slot.AddRange(this.slot);
            poseBoneExtraData.transform.Clear();
            poseBoneExtraData.transform.AddRange(this.transform);
        }
    }
}
