/*
 * Holds one Unity HumanBone's muscle limit settings together with the index of the matching
 * HumanBodyBones value, in a serializable form. GetAvatarData fills the fields from a HumanBone,
 * and Clone makes a field-by-field copy.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [System.Serializable]
    public class AvatarHumanBoneExtraData : IRiggingBoneExtraData
    {
        [SerializeField]
        public int avatarHumanBoneIndex;
        [SerializeField]
        public Vector3 Min;
        [SerializeField]
        public Vector3 Max;
        [SerializeField]
        public Vector3 Center;
        [SerializeField]
        public float AxisLength;
        [SerializeField]
        public bool UseDefaultValues;

        internal AvatarHumanBoneExtraData Clone()
        {
            return new AvatarHumanBoneExtraData() {
                avatarHumanBoneIndex = avatarHumanBoneIndex,
                Min = Min,
                Max = Max,
                Center = Center,
                AxisLength = AxisLength,
                UseDefaultValues = UseDefaultValues
            };
        }

        internal void GetAvatarData(HumanBone humanBone)
        {
            HumanBodyBones humanBodyBones;
            // Spaces are stripped and case is ignored, so a bone name such as "Left Upper Arm"
            // parses as HumanBodyBones.LeftUpperArm.
            if (Enum.TryParse(humanBone.humanName.Replace(" ", ""), true, out humanBodyBones))
            {
                avatarHumanBoneIndex = (int)humanBodyBones;
            }
            else
            {
                // -1 marks a bone name that has no HumanBodyBones value.
                avatarHumanBoneIndex = -1;
            }

            Min = humanBone.limit.min;
            Max = humanBone.limit.max;
            Center = humanBone.limit.center;
            AxisLength = humanBone.limit.axisLength;
            UseDefaultValues = humanBone.limit.useDefaultValues;

        }
    }
}
