/*
 * Holds a bone's local translation, rotation and scale as a serializable UMXTRS, filled from a
 * Unity SkeletonBone by GetAvatarSkeletonData.
 */
using System;

using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Store bone data
    /// </summary>
    [Serializable]
    public class AvatarSkeletonExtraData : IRiggingBoneExtraData
    { 
        [SerializeField] public UMXTRS avatarSkeletonLocalTRS;
        

        internal void GetAvatarSkeletonData(SkeletonBone skeletonBone)
        {
            this.avatarSkeletonLocalTRS = new UMXTRS(skeletonBone.position, skeletonBone.rotation, skeletonBone.scale);
        }
    }
}
