/*
 * Serializable copy of the humanoid muscle settings held in a HumanDescription: limb twist, arm
 * and leg stretch, feet spacing and the translation degree-of-freedom flag. GetAvartaData reads
 * these values from a description, and SetAvartaData writes them back into one.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class AvatarData
    {
        [SerializeField]
        public float upperArmTwist;
        [SerializeField]
        public float lowerArmTwist;
        [SerializeField]
        public float upperLegTwist;
        [SerializeField]
        public float lowerLegTwist;
        [SerializeField]
        public float armStretch;
        [SerializeField]
        public float legStretch;
        [SerializeField]
        public float feetSpacing;
        [SerializeField]
        public bool hasTranslationDoF;

        public AvatarData()
        {
        }

        /// <summary>
        /// Copies the settings field by field; other parts of the description, such as bone
        /// mappings, are not stored.
        /// </summary>
        public void GetAvartaData(HumanDescription humanDescription)
        {
            upperArmTwist = humanDescription.upperArmTwist;
            lowerArmTwist = humanDescription.lowerArmTwist;
            upperLegTwist = humanDescription.upperLegTwist;
            lowerLegTwist = humanDescription.lowerLegTwist;

            armStretch = humanDescription.armStretch;
            legStretch = humanDescription.legStretch;

            feetSpacing = humanDescription.feetSpacing;

            hasTranslationDoF = humanDescription.hasTranslationDoF;
        }

        /// <summary>
        /// HumanDescription is a struct, so the ref parameter is what lets these assignments reach
        /// the caller's copy. All other members of the description keep their values.
        /// </summary>
        public void SetAvartaData(ref HumanDescription humanDescription)
        {
            humanDescription.upperArmTwist = upperArmTwist;
            humanDescription.lowerArmTwist = lowerArmTwist;
            humanDescription.upperLegTwist = upperLegTwist;
            humanDescription.lowerLegTwist = lowerLegTwist;

            humanDescription.armStretch = armStretch;
            humanDescription.legStretch = legStretch;

            humanDescription.feetSpacing = feetSpacing;

            humanDescription.hasTranslationDoF = hasTranslationDoF;
        }
    }
}
