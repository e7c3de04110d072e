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
			float num = 1f;
			for (int i = 0; i < newVertices.Length; i++)
			{
				int vertexID = newVertices[i];
				EdVertexHelper edVertexHelper = new EdVertexHelper(edMesh, vertexID);
				if (!backupVerteices.TryGetValue(vertexID, out Vector3 value))
				{
					value = edVertexHelper.Pos;
					backupVerteices.Add(vertexID, value);
				}
				Vector3 pos = value;
				edVertexHelper.Pos = pos + plane.normal * ((0f - plane.GetDistanceToPoint(value)) * newStrengths[i] * num);
			}
			return true;
		}
	}
}
