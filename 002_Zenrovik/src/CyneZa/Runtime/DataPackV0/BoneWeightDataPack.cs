/*
 * Converts a Unity BoneWeight, which has four bone indices and four matching weights, to and from
 * two parallel MessagePack arrays. Slot k of boneIndex pairs with slot k of boneWeight.
 */
namespace Zenrovik.CyneZa.Runtime.DataPackV0
{
    using MessagePack;
    using UnityEngine;
    
    [MessagePackObject(false)]
    public struct BoneWeightDataPack
    {
        [Key(0)]
        public int[] boneIndex;
        [Key(1)]
        public float[] boneWeight;

        /// <summary>
        /// Allocates new length-4 arrays on every call, so a pack that is reused for another weight
        /// never keeps old values.
        /// </summary>
        public void Serialize(BoneWeight boneWeight)
        {
            this.boneIndex = new int[4];
            this.boneWeight = new float[4];
            this.boneIndex[0] = boneWeight.boneIndex0;
            this.boneIndex[1] = boneWeight.boneIndex1;
            this.boneIndex[2] = boneWeight.boneIndex2;
            this.boneIndex[3] = boneWeight.boneIndex3;
            this.boneWeight[0] = boneWeight.weight0;
            this.boneWeight[1] = boneWeight.weight1;
            this.boneWeight[2] = boneWeight.weight2;
            this.boneWeight[3] = boneWeight.weight3;
        }

        /// <summary>
        /// Reads only slots 0 to 3, so both arrays must hold at least four entries or indexing
        /// throws. The ref parameter lets the writes reach the caller's BoneWeight struct.
        /// </summary>
        public void Deserialize(ref BoneWeight boneWeight)
        {
            boneWeight.boneIndex0 = this.boneIndex[0];
            boneWeight.boneIndex1 = this.boneIndex[1];
            boneWeight.boneIndex2 = this.boneIndex[2];
            boneWeight.boneIndex3 = this.boneIndex[3];
            boneWeight.weight0 = this.boneWeight[0];
            boneWeight.weight1 = this.boneWeight[1];
            boneWeight.weight2 = this.boneWeight[2];
            boneWeight.weight3 = this.boneWeight[3];
        }

        public void Serialize(BoneWeight1[] boneWeight)
        {
        }
    }
}
