/*
 * Pushes brushed vertices along their scaled normals. On the first ProcessBrush call it caches a
 * scaled normal for every vertex. After that, each brushed vertex is placed at its position from
 * first touch plus normal × strength × intensity, with the intensity negated when Inverse is set.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class StandardBrushCommand : BrushCommand
	{
		private Dictionary<int, Vector3> backupVerteices = new Dictionary<int, Vector3>();
		[SerializeField]
		private float intensity;

		private Vector3[] VertexMoveScaleNormal;

		public Vector3 Normal { get; set; } = Vector3.up;

		public StandardBrushCommand( float intensity )
		{

			this.intensity = intensity;
		}

		public bool Inverse { get; set; } = false;

		protected override bool ProcessBrush( EdMesh edMesh, int[] newVertices, float[] newStrengths )
		{
			// The normals are built once per command, so later calls use normals from the mesh as
			// it was at the first call, not from the deformed shape.
			if( this.VertexMoveScaleNormal == null)
			{
				// The array is indexed directly by vertex ID.
				this.VertexMoveScaleNormal = new Vector3[edMesh.VertexPool.GetArrayLastIndex()];
				EdMesh tempMesh = edMesh;
				foreach( int i in new VertexIter( tempMesh ) )
				{
					EdVertexHelper vertexHelper = new EdVertexHelper( tempMesh, i );
					this.VertexMoveScaleNormal[i] = vertexHelper.GetVertexScaledNormal();
				}
			}

			float scale = this.Inverse ? -this.intensity : this.intensity;

			for (int i = 0; i < newVertices.Length; ++i) {
				int currentID = newVertices[i];
				EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, currentID);
				Vector3 backupPos;
				// The first-touch position is stored, so each call recomputes from it instead of
				// adding to the previous result. For example, with backup (0,0,0), normal (0,1,0)
				// and intensity 2, strength 0.5 gives (0,1,0), and a later strength of 0.25 gives
				// (0,0.5,0).
				if (backupVerteices.TryGetValue(currentID, out backupPos) == false) {
					backupPos = vertexHelper.Pos;
					backupVerteices.Add(currentID, backupPos);
				}
				vertexHelper.Pos = backupPos + this.VertexMoveScaleNormal[currentID] * newStrengths[i] * scale;				
			}
			return true;
		}
	}
}
