/*
 * Holds one serializable per-bone flag for automatic weighting that marks whether the bone is
 * excluded; Init resets it to false, and Clone copies it into a new instance.
 */
using System;
using Zenrovik.CyneZa.Runtime;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class AutoWeightBoneExtraData : IRiggingBoneExtraData
    {
        [SerializeField]
        public bool isExclude = false;

        public bool IsExclude
        {
            get => isExclude;
            set => isExclude = value;
        }

        public void Init()
        {
            isExclude = false;
        }

        internal AutoWeightBoneExtraData Clone()
        {
            var obj = new AutoWeightBoneExtraData
            {
                isExclude = isExclude
            };

            return obj;
        }
    }
}
