/*
 * Serializable per-face UV projection settings: a projection type from Box to Planar, a UV channel
 * index, scale, shift, rotation and one extra float.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct FaceUVParam
    {
        /// <summary>
        /// Box is 0, and the others follow as 1 to 4.
        /// </summary>
        public enum FaceUVParamType
        {
            Box = 0,
            Cylinder,
            Sphere,
            Triplanar,
            Planar,
        }

        [SerializeField]
        public FaceUVParamType uvParamType;
        [SerializeField]
        public int uvChannel;

        [SerializeField]
        public Vector2 uvScale;
        [SerializeField]
        public Vector2 uvShift;
        [SerializeField]
        public float uvRotation;

        [SerializeField]
        public float uvFloatParameter1;
    }
}
