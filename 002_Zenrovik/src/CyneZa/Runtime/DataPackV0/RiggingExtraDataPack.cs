/*
 * Stores a collection of per-bone rigging extras as an array of interface-typed packs, one slot
 * per entry. Serialize tests each entry against four concrete extra-data types and creates the
 * matching pack. Deserialize goes the other way: it builds each runtime object from the type its
 * pack reports, fills it and adds it to a new collection.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using System;
    
    [MessagePackObject(false)]
    public struct RiggingExtraDataPack
    {
        [Key(0)]
        public IRiggingBoneExtraDataPack[] collections;

        public void Serialize(RiggingExtraDataCollection riggingEnvelopeData)
        {
            collections = new IRiggingBoneExtraDataPack[riggingEnvelopeData.Collections.Count];
            for (int i = 0; i < collections.Length; i++)
            {
                IRiggingBoneExtraData extraData = riggingEnvelopeData.Collections[i];
                
                // The checks run in the order envelope, auto-weight, IK, pose, so an object that
                // is several of these types gets the first matching pack. An entry that is none of
                // them leaves its slot null.
                EnvelopeBoneExtraData envelopeExtra = extraData as EnvelopeBoneExtraData;
                AutoWeightBoneExtraData autoWeightExtra = extraData as AutoWeightBoneExtraData;
                IKBoneExtraData ikExtra = extraData as IKBoneExtraData;
                PoseBoneExtraData poseExtra = extraData as PoseBoneExtraData;
                
                if (envelopeExtra != null)
                {
                    collections[i] = new RiggingEnvelopeDataPack();
                    ((RiggingEnvelopeDataPack)collections[i]).Serialize(envelopeExtra);
                }
                else if (autoWeightExtra != null)
                {
                    collections[i] = new RiggingAutoWeightDataPack();
                    ((RiggingAutoWeightDataPack)collections[i]).Serialize(autoWeightExtra);
                }
                else if (ikExtra != null)
                {
                    collections[i] = new RiggingIKDataPack();
                    ((RiggingIKDataPack)collections[i]).Serialize(ikExtra);
                }
                else if (poseExtra != null)
                {
                    collections[i] = new RiggingPoseDataPack();
                    ((RiggingPoseDataPack)collections[i]).Serialize(poseExtra);
                }
            }
        }

        public void Deserialize(out RiggingExtraDataCollection riggingEnvelopeData)
        {
            riggingEnvelopeData = new RiggingExtraDataCollection();
            for (int i = 0; i < collections.Length; i++)
            {
                // CreateInstance needs a public parameterless constructor on DataType. Every slot
                // must be non-null here, since DataType is read from it.
                var extraData = Activator.CreateInstance(collections[i].DataType) as IRiggingBoneExtraData;
                collections[i].Deserialize(ref extraData);
                riggingEnvelopeData.SetExtraData(extraData);
            }
        }
    }
}
