using System;
using MessagePack;
using UnityEngine;

// ReSharper disable InconsistentNaming
// ReSharper disable ArrangeObjectCreationWhenTypeNotEvident

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// linked-vertex/edge/faces
    /// </summary>
    [Serializable]
    public struct EdLoop
    {
        /// <summary>
        /// vertex
        /// </summary>
        public int vertex;

        /// <summary>
        /// edge
        /// </summary>
        public int edge;

        /// <summary>
        /// face
        /// </summary>
        public int face;

        /// <summary>
        /// uv
        /// </summary>
        public int uv;

        /// <summary>
        /// These relate to holes in the face.
        /// </summary>
        public int faceHole;

        /*
         * These relate to the disk cycle that encircles the edge radially.
         * 
         * Imagine standing next to a fan (ceiling or table, what-evs), 
         * the blades of the fan form a radial cycle, the boundry between the air and each blade is an 'edge',
         * and the point where the blade meets the rod is the 'vertex'.
         * The 'face' would be the surface of the fan blade.
         */
        public int radialPrev;
        public int radialNext;
        /*
        * These relate to the boundry cycle about the face.
        */
        public int loopPrev;
        public int loopNext;
        
        public override string ToString()
        {
            return
                $"l v {vertex},e {edge},f {face},rp {radialPrev},rn {radialNext},lp {loopPrev},ln {loopNext},uv {uv},hole {faceHole}";
        }

        public void ApplyOffset(EdElemDeadOffsetBuffers offsetBuffers)
        {
            if (vertex != -1)
            {
                vertex -= offsetBuffers.vBuffer[vertex];
            }
            if (edge != -1)
            {
                edge -= offsetBuffers.eBuffer[edge];
            }
            if (face != -1)
            {
                face -= offsetBuffers.fBuffer[face];
            }
            if (uv != -1)
            {
                uv -= offsetBuffers.uBuffer[uv];
            }
            if (faceHole != -1)
            {
                faceHole -= offsetBuffers.hBuffer[faceHole];
            }
            if (radialPrev != -1)
            {
                radialPrev -= offsetBuffers.lBuffer[radialPrev];
            }
            if (radialNext != -1)
            {
                radialNext -= offsetBuffers.lBuffer[radialNext];
            }
            if (loopPrev != -1)
            {
                loopPrev -= offsetBuffers.lBuffer[loopPrev];
            }
            if (loopNext != -1)
            {
                loopNext -= offsetBuffers.lBuffer[loopNext];
            }
        }
    }
}
