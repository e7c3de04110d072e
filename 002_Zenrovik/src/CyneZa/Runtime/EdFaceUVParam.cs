/*
 * Holds one face ID with its UV parameter list, and shifts that ID down by the per-face amount in
 * the offset buffer.
 */
using System;
using Zenrovik.UModeler;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct EdFaceUVParam
    {
        [SerializeField] public int faceID;
        [SerializeField] public System.Collections.Generic.List<FaceUVParam> uvParams;


        public int linkedElementID => this.faceID;

        internal void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            // The -1 ID is skipped because it would be an out-of-range index into fBuffer.
            if (this.faceID != -1)
            {
                this.faceID -= offsetBuffers.fBuffer[this.faceID];
            }
        }
    }
}
