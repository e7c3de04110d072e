/* Stand-in for Unity's HumanDescription: how a skeleton maps onto the humanoid avatar, with its muscle settings. */
using System;

namespace UnityEngine
{
    [Serializable]
    public struct HumanDescription
    {
        public HumanBone[] human;
        public SkeletonBone[] skeleton;
        public float upperArmTwist;
        public float lowerArmTwist;
        public float upperLegTwist;
        public float lowerLegTwist;
        public float armStretch;
        public float legStretch;
        public float feetSpacing;
        public bool hasTranslationDoF;
    }
}
