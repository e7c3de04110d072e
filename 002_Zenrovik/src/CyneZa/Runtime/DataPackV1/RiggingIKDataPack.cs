/*
 * Packs a bone's IK extra data, meaning whether it is an IK target and its pole position, for the
 * rigging extra data pack interface; DataType names IKBoneExtraData as the data it handles.
 */
using System;
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject]
    public class RiggingIKDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)] public bool IsIKTarget;
        [Key(1)] public Vector3 PolePosition;

        [IgnoreMember]
        public Type DataType => typeof(IKBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            // Both methods cast to IKBoneExtraData, so only that type may be passed in.
            IKBoneExtraData ikboneExtraData = (IKBoneExtraData)boneExtraData;
            this.IsIKTarget = ikboneExtraData.IsIKTarget;
            this.PolePosition = (Vector3)ikboneExtraData.PolePosition;
        }

        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            IKBoneExtraData ikboneExtraData = (IKBoneExtraData)boneExtraData;
            ikboneExtraData.IsIKTarget = this.IsIKTarget;
            ikboneExtraData.PolePosition = (UnityEngine.Vector3)this.PolePosition;
        }
    }
}
