/*
 * Holds a bone's envelope: a segment from startPosition to endPosition with an outer and an inner
 * radius at each end. The radius properties keep each inner radius no larger than its outer radius
 * by moving the other value along. Init derives a default envelope from the bone hierarchy, and
 * Clone copies every field.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class EnvelopeBoneExtraData : IRiggingBoneExtraData
    {
        [SerializeField]
        public bool IsEnable;
        [SerializeField]
        public Vector3 startPosition;
        [SerializeField]
        public Vector3 endPosition;
        [SerializeField]
        public float startRadius;
        [SerializeField]
        public float endRadius;
        [SerializeField]
        public float startInnerRadius;
        [SerializeField]
        public float endInnerRadius;
        /// <summary>
        /// Setting an outer radius below its inner radius lowers the inner one to match. For
        /// example, StartRadius = 0.1 with an inner radius of 0.2 leaves both at 0.1. Setting an
        /// inner radius above its outer radius raises the outer one. Writing the public fields
        /// bypasses both rules.
        /// </summary>
        public float StartRadius 
        { 
            get { return startRadius; } 
            set { startRadius = value; if (startInnerRadius > value) { startInnerRadius = value; } } 
        }
        public float EndRadius 
        { 
            get { return endRadius; } 
            set { endRadius = value; if (endInnerRadius > value) { endInnerRadius = value; } } }
        public float StartInnerRadius 
        { 
            get { return startInnerRadius; } 
            set { startInnerRadius = value; if (startRadius < value) { startRadius = value; } } }
        public float EndInnerRadius 
        { 
            get { return endInnerRadius; } 
            set { endInnerRadius = value;  if (endRadius < value) { endRadius = value; } }
        }

        /// <summary>
        /// The segment runs from the bone's world position to the end of its first child, or to
        /// itself when the bone has no child. While the length is below float.Epsilon, the
        /// measurement restarts from each parent's start in turn. Only dist changes in that loop,
        /// not startPosition.
        /// </summary>
        public void Init(List<RiggingBoneTree.RiggingBone> riggingBones, RiggingBoneTree.RiggingBone riggingBone)
        {
            IsEnable = true;
            Matrix4x4 worldToLocalMatrix = riggingBone.transform.worldToLocalMatrix;
            startPosition = riggingBone.transform.position;
            RiggingBoneTree.RiggingBone child = riggingBone.GetChildren(riggingBones, 0);
            endPosition = child == null ? startPosition : child.GetEnd(riggingBones);
            float dist = Vector3.Distance(startPosition, endPosition);
            RiggingBoneTree.RiggingBone parent = riggingBone.GetParent(riggingBones);
            while (dist < float.Epsilon && parent != null)
            {
                dist = Vector3.Distance(parent.GetStart(riggingBones), endPosition);
                parent = parent.GetParent(riggingBones);
            }

            // If the length is still zero, a segment of one unit along world up is centred on the
            // bone: the start moves up 0.5, the end moves down 0.5, and dist becomes 0.5.
            if(dist < float.Epsilon)
            {
                dist = 0.5f;
                startPosition += Vector3.up * dist;
                endPosition -= Vector3.up * dist;
            }

            // For example, dist 2 gives outer radii of 0.5 and inner radii of 0.25 at both ends.
            // The fallback dist of 0.5 gives 0.125 and 0.0625.
            this.startRadius = this.endRadius = dist / 4.0f;
            this.startInnerRadius = this.endInnerRadius = this.startRadius / 2.0f;
        }

        internal EnvelopeBoneExtraData Clone()
        {
            return new EnvelopeBoneExtraData()
            {
                IsEnable = IsEnable,
                startPosition = startPosition,
                endPosition = endPosition,
                startRadius = startRadius,
                endRadius = endRadius,
                startInnerRadius = startInnerRadius,
                endInnerRadius = endInnerRadius,
            };
        }
    }
}
