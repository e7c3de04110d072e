/*
 * Copies seven envelope settings of a bone between the bone's extra data and numbered pack keys:
 * an enable flag, start and end positions, and outer and inner radii at each end.
 */
using Zenrovik.CyneZa.Runtime.MessagePack;

namespace Zenrovik.CyneZa.Runtime.DataPackV1
{
    [MessagePackObject()]
    public class RiggingEnvelopeDataPack : IRiggingBoneExtraDataPack
    {
        [Key(0)] public bool IsEnable;
        [Key(1)] public Vector3 startPosition;
        [Key(2)] public Vector3 endPosition;
        [Key(3)] public float startRadius;
        [Key(4)] public float endRadius;
        [Key(5)] public float startInnerRadius;
        [Key(6)] public float endInnerRadius;

        /// <summary>
        /// Marked ignore so the type is not packed; it names the extra data this pack handles.
        /// </summary>
        [IgnoreMember]
        public System.Type DataType => typeof(EnvelopeBoneExtraData);

        public void Serialize(IRiggingBoneExtraData boneExtraData)
        {
            // The cast gives null for extra data of another type.
            var envelopeData = boneExtraData as EnvelopeBoneExtraData;
            this.IsEnable = envelopeData.IsEnable;
            this.startPosition = envelopeData.startPosition;
            this.endPosition = envelopeData.endPosition;
            this.startRadius = envelopeData.startRadius;
            this.endRadius = envelopeData.endRadius;
            this.startInnerRadius = envelopeData.StartInnerRadius;
            this.endInnerRadius = envelopeData.endInnerRadius;
        }
        /// <summary>
        /// The fields are written into the passed object itself, and the reference is not replaced,
        /// so the ref brings no new instance back.
        /// </summary>
        public void Deserialize(ref IRiggingBoneExtraData boneExtraData)
        {
            var envelopeData = boneExtraData as EnvelopeBoneExtraData;
            envelopeData.IsEnable = this.IsEnable;
            envelopeData.startPosition = this.startPosition;
            envelopeData.endPosition = this.endPosition;
            envelopeData.startRadius = this.startRadius;
            envelopeData.endRadius = this.endRadius;
            envelopeData.StartInnerRadius = this.startInnerRadius;
            envelopeData.endInnerRadius = this.endInnerRadius;
        }
    }
}
