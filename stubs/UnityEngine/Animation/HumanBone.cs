/* Stand-in for Unity's HumanBone: which bone of the skeleton plays a humanoid bone, with its limits. */
using System;

namespace UnityEngine
{
    [Serializable]
    public struct HumanBone
    {
        public string boneName;
        public string humanName;
        public HumanLimit limit;
    }
}
