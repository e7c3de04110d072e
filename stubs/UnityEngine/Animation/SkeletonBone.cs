/* Stand-in for Unity's SkeletonBone: a bone of the avatar's skeleton in its reference pose. */
using System;

namespace UnityEngine
{
    [Serializable]
    public struct SkeletonBone
    {
        public string name;
        public Vector3 position;
        public Quaternion rotation;
        public Vector3 scale;
    }
}
