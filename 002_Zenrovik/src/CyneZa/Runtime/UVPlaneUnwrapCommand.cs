/*
 * Projects the UVs of selected faces onto a plane or through the camera view. The constructor
 * fixes the face set and stores the distinct UV IDs, in one channel, of the loops that
 * FindAllLoops returns for those faces. Execute picks a projection plane from the axis, either per
 * face or shared by all faces, writes UVs through PlaneUnwrap or ViewportUnwrap, and ends with
 * UpdateLoops.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class UVPlaneUnwrapCommand : UVPositionCommand
	{
		public enum ProjectionAxis
		{
			Normal,
			View,
			X,
			Y,
			Z
		}

		[field: SerializeField]
		public int[] SelectedFaceIDs { get; set; }

		[field: SerializeField]
		public ProjectionAxis Axis { get; set; }

		[field: SerializeField]
		public bool Individual { get; set; }

		[field: SerializeField]
		public bool ProjectionReverse { get; set; }

		[field: SerializeField]
		public Matrix4x4 WorldToCameraMatrix { get; set; }

		private UVPlaneUnwrapCommand()
		{
		}

		public UVPlaneUnwrapCommand(CyneZaEditableMesh modelerMesh, Matrix4x4 inWorldToCameraMatrix, IEnumerable<int> inSelectedFaceIDs, int uvChannel, ProjectionAxis inAxis, bool inIndividual, bool inProjectionReverse = false)
		{
			if (modelerMesh == null)
			{
				throw new ArgumentNullException("modelerMesh");
			}
			ModelerMesh = modelerMesh;
			Axis = inAxis;
			WorldToCameraMatrix = inWorldToCameraMatrix;
			UVChannel = uvChannel;
			// A null face list falls back to the modeler's currently selected faces.
			if (inSelectedFaceIDs == null)
			{
				SelectedFaceIDs = GetModeler().GetSelection().GetSelectedFaceIDs().ToArray();
			}
			else
			{
				SelectedFaceIDs = inSelectedFaceIDs.ToArray();
			}
			Individual = inIndividual;
			ProjectionReverse = inProjectionReverse;
			EdMeshHelper edMeshHelper = new EdMeshHelper(GetEdMesh());
			edMeshHelper.FindAllLoops(SelectedFaceIDs, out HashSet<int> _, out List<int> loopsList);
			// Several loops can share one UV ID, so Distinct keeps each UV once; e.g. loops 4 and
			// 5 both on UV 9 give [9].
			UVIDs = loopsList.Select((int a) => GetEdMesh().LoopPool.GetMultiUVChannelUVID(a, UVChannel)).Distinct().ToArray();
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			Matrix4x4 localToWorldMatrix = GetModeler().transform.localToWorldMatrix;
			Matrix4x4 worldToLocalMatrix = GetModeler().transform.worldToLocalMatrix;
			PlaneEx axisPlane;
			// X, Y and Z are world axes turned into local space, so the projection follows world
			// orientation whatever the object's rotation; Normal and View start from local up.
			switch (Axis)
			{
			case ProjectionAxis.X:
				axisPlane = new PlaneEx(worldToLocalMatrix.MultiplyVector(Vector3.right), 0f);
				break;
			case ProjectionAxis.Y:
				axisPlane = new PlaneEx(worldToLocalMatrix.MultiplyVector(Vector3.up), 0f);
				break;
			case ProjectionAxis.Z:
				axisPlane = new PlaneEx(worldToLocalMatrix.MultiplyVector(Vector3.forward), 0f);
				break;
			default:
				axisPlane = new PlaneEx(Vector3.up, 0f);
				break;
			}
			if (ProjectionReverse)
			{
				axisPlane.Normal = -axisPlane.Normal;
			}
			if (Individual)
			{
				for (int i = 0; i < SelectedFaceIDs.Length; i++)
				{
					EdFaceHelper edFaceHelper = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[i]);
					if (!edFaceHelper.GetUnwrappedChannel(UVChannel))
					{
						Debug.LogWarning($"FaceID : {edFaceHelper.GetID()} is not unwrapped");
						continue;
					}
					PlaneEx plane;
					switch (Axis)
					{
						case ProjectionAxis.Normal:
							plane = edFaceHelper.Plane;
							// By default the face plane's normal is negated and reverse leaves it
							// as is, matching the shared branch, which also negates the summed
							// normal.
							if (!ProjectionReverse)
							{
								plane.Normal = -plane.Normal;
							}
							break;
						default:
							plane = axisPlane;
							break;
					}
					if (Axis != ProjectionAxis.View)
					{
						PlaneUnwrap(SelectedFaceIDs[i], plane);
					}
					else
					{
						ViewportUnwrap(SelectedFaceIDs[i], localToWorldMatrix);
					}
				}
			}
			else
			{
				PlaneEx projectionPlane;
				if (Axis == ProjectionAxis.Normal)
				{
					// Each unwrapped face adds its normal with equal weight; e.g. (0,1,0) and
					// (1,0,0) give direction (0.707,0.707,0) before negation, and a zero or
					// cancelled sum normalizes to the zero vector.
					Vector3 normalSum = Vector3.zero;
					for (int j = 0; j < SelectedFaceIDs.Length; j++)
					{
						EdFaceHelper faceHelper = new EdFaceHelper(GetEdMesh(), SelectedFaceIDs[j]);
						if (!faceHelper.GetUnwrappedChannel(UVChannel))
						{
							Debug.LogWarning($"FaceID : {faceHelper.GetID()} is not unwrapped");
						}
						else
						{
							normalSum += faceHelper.Plane.Normal;
						}
					}
					projectionPlane = new PlaneEx(-normalSum.normalized, 0f);
					if (ProjectionReverse)
					{
						projectionPlane.Normal = -projectionPlane.Normal;
					}
				}
				else
				{
					projectionPlane = axisPlane;
				}
				if (Axis != ProjectionAxis.View)
				{
					// Unlike the per-face branch, faces that failed the unwrap check are still
					// projected here; they were only left out of the normal sum.
					for (int k = 0; k < SelectedFaceIDs.Length; k++)
					{
						PlaneUnwrap(SelectedFaceIDs[k], projectionPlane);
					}
				}
				else
				{
					for (int l = 0; l < SelectedFaceIDs.Length; l++)
					{
						ViewportUnwrap(SelectedFaceIDs[l], localToWorldMatrix);
					}
				}
			}
			UpdateLoops();
		}

		private void ViewportUnwrap(int faceID, Matrix4x4 matrix)
		{
			// Object-to-world followed by the stored world-to-camera matrix maps each loop's local
			// vertex position into camera space, and that point is written as the UV.
			Matrix4x4 mat = WorldToCameraMatrix * matrix;
			using (IEnumerator<int> enumerator = new FaceAndHoleLoopIter(GetEdMesh(), faceID).GetEnumerator())
			{
				while (enumerator.MoveNext())
				{
					int loopID = enumerator.Current;
					EdLoopHelper edLoopHelper = new EdLoopHelper(GetEdMesh(), loopID);
					EdUVHelper edUVHelper = new EdUVHelper(GetEdMesh(), edLoopHelper.GetUVID(UVChannel));
					edUVHelper.UV = mat.MultiplyPoint3x4(edLoopHelper.VertexPos);
				}
			}
		}
	}
}
