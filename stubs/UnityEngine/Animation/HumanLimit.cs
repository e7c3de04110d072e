/* Stand-in for Unity's HumanLimit: the rotation limits of a humanoid bone. */
using System;

namespace UnityEngine
{
    [Serializable]
    public struct HumanLimit
    {
        public bool useDefaultValues;
        public Vector3 min;
        public Vector3 max;
        public Vector3 center;
        public float axisLength;
    }
}
