/*
 * Holds a loop ID. ApplyOffset lowers it by lBuffer's entry for that ID, for example 10 becomes 7
 * when the entry is 3, and leaves -1 unchanged.
 */
using System.Runtime.CompilerServices;

namespace Zenrovik.CyneZa.Runtime
{
    using System;
    using UnityEngine;

    [Serializable]
    public struct EdNormal
    {
        public int loopID;

        public override string ToString()
        {
            return string.Format("v {0}", loopID);
        }
        public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            if (loopID != -1)
            {
                loopID -= offsetBuffers.lBuffer[loopID];
            }
        }
    }

}
