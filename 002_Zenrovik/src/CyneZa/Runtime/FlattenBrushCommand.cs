/*
 * Brush that pulls vertices toward a plane, moving each one by the fraction of its distance that
 * its brush strength gives.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class FlattenBrushCommand : BrushCommand
	{
		public Plane Plane { get; set; }

		private System.Collections.Generic.Dictionary<int, Vector3> backupVerteices = new System.Collections.Generic.Dictionary<int, Vector3>();

		public FlattenBrushCommand()
		{
		}

		public FlattenBrushCommand(AnimationCurve fallOff)
			: base(null, null, fallOff)
		{
		}

		protected override bool ProcessBrush(EdMesh edMesh, int[] newVertices, float[] newStrengths)
		{
			Plane plane = Plane;
			for (int i = 0; i < newVertices.Length; i++)
			{
				int vertexID = newVertices[i];
				EdVertexHelper edVertexHelper = new EdVertexHelper(edMesh, vertexID);
				if (!backupVerteices.TryGetValue(vertexID, out Vector3 originalPos))
				{
					originalPos = edVertexHelper.Pos;
					backupVerteices.Add(vertexID, originalPos);
				}
				// Always measured from the position first seen in this stroke, so repeated dabs do
				// not compound; e.g. distance 2 at strength 0.5 ends 1 unit from the plane,
				// strength 1 lands on it.
				edVertexHelper.Pos = originalPos + plane.normal * ((0f - plane.GetDistanceToPoint(originalPos)) * newStrengths[i]);
			}
			return true;
		}
	}
}
