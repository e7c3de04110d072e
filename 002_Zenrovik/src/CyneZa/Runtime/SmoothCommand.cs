/*
 * Brush smoothing that pulls each brushed vertex toward the centroid of its edge-connected
 * neighbours, scaled by that vertex's brush strength. ProcessBrush passes the brush's vertex and
 * strength arrays straight to the static SmoothVertex, which moves positions in place, and
 * ProcessBrush always reports success.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class SmoothCommand : BrushCommand
    {
        public SmoothCommand() : base()
        {
        }

        public SmoothCommand(AnimationCurve fallOff) : base(null, null, fallOff)
        {
        }

        protected override bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths)
        {
            SmoothVertex(newVertices, newStrengths, edMesh);
            return true;
        }

        public static void SmoothVertex(int[] newVertices, float[] newStrengths, EdMesh edMesh)
        {
            var BaseVertexMoving = new Dictionary<int, Vector3>();
            // newVertices and newStrengths are parallel arrays, so strength i applies to vertex i.
            // Positions are written in place as the loop runs, so a neighbour that appears earlier
            // in the array contributes its already moved position.
            for (int i = 0; i < newVertices.Length; i++)
            {
                //// 대상 vertex 정보를 가지고 온다.
                int VID = newVertices[i];
                var VHelper = new EdVertexHelper(edMesh, VID);
                VHelper.FindAllEdgeIDs(out var edgeIDs);
                if (edgeIDs.Count == 0)
                {
                    continue;
                }
                var NewPos = Vector3.zero;
                foreach (var edgeID in edgeIDs)
                {
                    EdEdgeHelper EHelper = new EdEdgeHelper(edMesh, edgeID);
                    int ConnectedVID = EHelper.GetAnotherVID(VID);
                    if (BaseVertexMoving.TryGetValue(ConnectedVID, out var value))
                    {
                        NewPos += value - VHelper.Pos;
                    }
                    else
                    {
                        var connVertexHelper = new EdVertexHelper(edMesh, ConnectedVID);
                        NewPos += connVertexHelper.Pos - VHelper.Pos;
                    }
                }
                // The vertex moves by the average neighbour offset times half its strength. For
                // example, a vertex at the origin with neighbours (2,0,0) and (0,2,0) at strength
                // 1 has offset sum (2,2,0) and average (1,1,0), so it moves to (0.5,0.5,0),
                // halfway to the centroid.
                VHelper.Pos = VHelper.Pos + NewPos / (float)edgeIDs.Count * 0.5f * newStrengths[i];
            }
        }
    }
}
