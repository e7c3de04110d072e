/*
 * Records the whole mesh for undo under a single label, then kills each listed face in turn on
 * that mesh.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class KillFacesUndoExecutor
	{
		public static void KillFaces(CyneZaEditableMesh modelerMesh, List<int> detatchFaceIDs)
		{
			GameObjectDelegate.RecordCompleteObject(modelerMesh.GetEdMesh(), "Detatch Faces");
			foreach (var fid in detatchFaceIDs)
			{
				EdMeshUtility.KillFace(modelerMesh.GetEdMesh(), fid);
			}
		}
	}
}
