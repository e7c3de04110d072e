/*
 * IK settings for one rigging bone: a flag marking the bone as an IK target and a pole position,
 * each exposed through a property. Init resets only the target flag and leaves the pole position
 * as it is. Clone copies both values into a new instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class IKBoneExtraData : IRiggingBoneExtraData
    {
        [SerializeField]
        public bool isIKTarget;
        public bool IsIKTarget
        {
            get => isIKTarget;
            set => isIKTarget = value;
        }

        public Vector3 polePosition;
        public Vector3 PolePosition
        {
            get => polePosition;
            set => polePosition = value;
        }

        public void Init(List<RiggingBoneTree.RiggingBone> riggingBones, RiggingBoneTree.RiggingBone riggingBone)
        {
            isIKTarget = false;
        }

        internal IKBoneExtraData Clone()
        {
            var clone = new IKBoneExtraData();
            clone.isIKTarget = this.isIKTarget;
            clone.polePosition = this.polePosition;

            return clone;
        }
    }
}
