/*
 * Ties a hotspot to a face ID and a UV channel. ApplyOffset leaves -1 alone and otherwise
 * subtracts the face's fBuffer entry, so face 10 with offset 3 becomes 7.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct EdHotspot
    {
        public int   linkedElementID => faceID;
        [SerializeField]
        public int   faceID;
        [SerializeField]
        public byte  uvChannel;
        
        internal void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            if (faceID != -1) faceID -= offsetBuffers.fBuffer[faceID];
        }
    }
}
