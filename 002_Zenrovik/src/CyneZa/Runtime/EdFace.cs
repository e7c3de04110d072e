/*
 * Stores a face's entry indices into the loop and hole lists, along with its render flags,
 * smoothing mask, unwrapped channels and material; ApplyOffset remaps both entry indices by
 * subtracting the offset stored at each index.
 */
using System;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public struct EdFace
    {
        public int entryLoop; // first loop belonging to the face
        public int entryHole; // first hole belonging to the face
        public EEdRenderableFlag renderableFlags;
        public int smoothingMask;
        public byte unwrappedChannel;
        public int matID;

        public override string ToString()
        {
            return
                $"f {entryLoop}, {entryHole}, {smoothingMask}, {unwrappedChannel:X}";
        }

        public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            // A value of -1 means the face has no loop or hole and is left unchanged; otherwise,
            // for example, entryLoop 10 with lBuffer[10] = 3 becomes 7.
            if (entryLoop != -1)
                entryLoop -= offsetBuffers.lBuffer[entryLoop];

            if (entryHole != -1)
                entryHole -= offsetBuffers.hBuffer[entryHole];
        }
    }
}
