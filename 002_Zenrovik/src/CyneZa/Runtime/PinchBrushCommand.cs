/*
 * A sculpt brush that pulls each brushed vertex toward Plane along the plane normal by an eighth
 * of its signed distance, scaled by its strength.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class PinchBrushCommand : BrushCommand
    {
        public Plane Plane { get; set; }

        public PinchBrushCommand()
        { }

        public PinchBrushCommand(AnimationCurve fallOff)
            : base((int[])null, (float[])null, fallOff)
        {}

        protected override bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths)
        {
            var thePlane = Plane;
            float pinchFactor = 0.125f;
            for (int i = 0; i < newVertices.Length; ++i)
            {
                var eachVertexID = newVertices[i];
                var vertexHelper = new EdVertexHelper(edMesh, eachVertexID);
                var originalPos = vertexHelper.Pos;
                // Negating the signed distance moves the vertex toward the plane from either side;
                // for example, distance 2 and strength 1 give a move of 0.25 toward the plane.
                vertexHelper.Pos = originalPos + thePlane.normal * (-thePlane.GetDistanceToPoint(originalPos) * newStrengths[i] * pinchFactor);
            }
            return true;
        }
    }
}
