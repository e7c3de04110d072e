/*
 * An editable-mesh command that pushes selected vertices along a per-vertex direction by Distance
 * and restores them on undo. The constructor copies the vertex and face selection and calls
 * InitTransform. InitTransform refreshes the planes of faces touching the selection, saves each
 * vertex's start position, picks its direction from MoveOption, and collects the face and loop IDs
 * whose cache must be invalidated. Execute writes start plus direction times Distance, undo writes
 * the saved starts back, and both then mark faces and loops dirty. Per-vertex work runs in
 * parallel over index ranges, with each index written by one range only.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public class MoveIndividualCommand : UMXModelerCommandBase
	{
		[field: SerializeField]
		public float Distance { get; set; }

		[field: SerializeField]
		public int[] VertexIDs { get; set; }

		[field: SerializeField]
		public int[] FaceIDs { get; set; }

		[field: SerializeField]
		public int[] LoopIDs { get; set; }

		[field: SerializeField]
		public int[] FaceNormalUpdateIDs { get; set; }

		[field: SerializeField]
		public Vector3[] OriginalPositions { get; set; }

		[field: SerializeField]
		public Vector3[] MoveNormalVector { get; set; }

		[field: SerializeField]
		public Option MoveOption { get; set; }

		public override EdBuildHint BuildHint
		{
			get
			{
				return EdBuildHint.MeshAll;
			}
		}

		[SerializeField]
		private Matrix4x4 worldToLocalMat = Matrix4x4.zero;

		public MoveIndividualCommand(CyneZaEditableMesh modeler, List<int> inVertexIDs, List<int> inFaceIDs, Option inMoveOption)
		{
			ModelerMesh = modeler;
			VertexIDs = inVertexIDs.ToArray();
			FaceIDs = inFaceIDs.ToArray();
			MoveOption = inMoveOption;
			InitTransform();
		}

		public enum Option
		{
			GizmoDefault,
			IndividualNormal,
			VertexNormal,
			AverageNormal
		}

		protected void InitTransform()
		{
			// Distance starts at 0, so executing before Distance is set leaves the vertices at
			// their saved positions.
			Distance = 0f;
			OriginalPositions = new Vector3[VertexIDs.Length];
			MoveNormalVector = new Vector3[VertexIDs.Length];

			var partitioner = Partitioner.Create(0, VertexIDs.Length);

			// Faces
			var lockFaceList = new object();
			var facesList = new HashSet<int>();
			HashSet<int> selectedFaceHash = new HashSet<int>(FaceIDs);

			var edMesh = GetEdMesh();

			// Each range gathers faces into its own set and merges once under the lock, keeping
			// the shared HashSet out of concurrent writes.
			UMXParallel.ForEach(partitioner, (range, loopState) =>
			{
				HashSet<int> tempFaces = new HashSet<int>();
				for (int i = range.Item1; i < range.Item2; i++)
				{
					EdVertexHelper vertexHelper = new EdVertexHelper(edMesh, VertexIDs[i]);
					vertexHelper.FindAllFaceIDs(out HashSet<int> result);
					tempFaces.UnionWith(result);
				}
				lock (lockFaceList)
					facesList.UnionWith(tempFaces);
			});

			var collectFaceIDs = facesList.ToArray();

			var parFaceCollect = Partitioner.Create(0, collectFaceIDs.Length);
			// Planes are refreshed before any normal is read below, so the directions reflect
			// current geometry.
			UMXParallel.ForEach(parFaceCollect, (range, loopState) =>
			{
				for (int i = range.Item1; i < range.Item2; i++)
				{
					EdFaceHelper faceHelper = new EdFaceHelper(edMesh, collectFaceIDs[i]);
					faceHelper.UpdatePlane();
				}
			});

			var averageNormal = Vector3.zero;
			if (MoveOption == Option.AverageNormal)
			{
				foreach (var faceID in FaceIDs)
				{
					var faceHelper = new EdFaceHelper(edMesh, faceID);
					averageNormal = averageNormal + faceHelper.Plane.Normal;
				}
				// The sum of the selected faces' normals is made unit length; with no selected
				// faces it stays zero.
				averageNormal.Normalize();
			}


			UMXParallel.ForEach(partitioner, (range, loopState) =>
			{
				for (int i = range.Item1; i < range.Item2; i++)
				{
					var vertexHelper = new EdVertexHelper(edMesh, VertexIDs[i]);
					OriginalPositions[i] = vertexHelper.Pos;

					// GizmoDefault has no case, so its entries keep the array's default zero
					// vector and those vertices do not move.
					switch (MoveOption)
					{
						case Option.AverageNormal:
							{
								MoveNormalVector[i] = averageNormal;
							}
							break;

						case Option.IndividualNormal:
							{
								vertexHelper.FindAllFaceIDs(out HashSet<int> result);

								// The first selected face met in the set's iteration order
								// supplies the normal; if none is selected, the direction stays
								// zero.
								foreach (var faceID in result)
								{
									if (selectedFaceHash.Contains(faceID))
									{
										var faceHelper = new EdFaceHelper(edMesh, faceID);
										MoveNormalVector[i] = faceHelper.Plane.Normal;
										break;
									}
								}
							}
							break;
						case Option.VertexNormal:
							{
								Vector3 totalNormal = Vector3.zero;
								HashSet<Vector3> hashSetPlaneNormal = new HashSet<Vector3>();

								vertexHelper.FindAllFaceIDs(out HashSet<int> result);

								foreach (var faceID in result)
								{
									var faceHelper = new EdFaceHelper(edMesh, faceID);
									// Exactly equal normals count once, so coplanar neighbours do
									// not weigh twice. The sum is not normalized: normals (0,1,0),
									// (0,1,0) and (1,0,0) give (1,1,0), with a length of about
									// 1.41.
									if (!hashSetPlaneNormal.Contains(faceHelper.Plane.Normal))
									{
										totalNormal += faceHelper.Plane.Normal;
										hashSetPlaneNormal.Add(faceHelper.Plane.Normal);
									}
								}
								MoveNormalVector[i] = totalNormal;
							}
							break;
					}
				}
			});

			var meshHelper = new EdMeshHelper(edMesh);
			// The face and loop IDs from the touched faces are kept so that execute and undo can
			// mark their cached data dirty.
			meshHelper.FindAllLoops(collectFaceIDs, out HashSet<int> faceNormalCalculateList, out List<int> lLoops);
			FaceNormalUpdateIDs = faceNormalCalculateList.ToArray();
			LoopIDs = lLoops.ToArray();
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			UpdatePosition(commandContext.IsRedoing);
		}

		public void UpdatePosition(bool isRedoing)
		{
			if (!isRedoing)
			{
				// The matrix is captured only on a first execution; a redo keeps the serialized
				// value.
				worldToLocalMat = GetModeler().transform.worldToLocalMatrix;
			}

			var partitioner = Partitioner.Create(0, VertexIDs.Length);

			var edMesh = GetEdMesh();
			UMXParallel.ForEach(partitioner, (range, loopState) =>
			{
				for (int i = range.Item1; i < range.Item2; i++)
				{
					var vertexHelper = new EdVertexHelper(edMesh, VertexIDs[i]);
					// Example: start (0,0,0), direction (0,1,0) and Distance 0.5 give (0,0.5,0).
					// The position is recomputed from the saved start each time, so repeated calls
					// do not accumulate.
					vertexHelper.Pos = OriginalPositions[i] + (MoveNormalVector[i] * Distance);
				}
			});

			InvalidateData();
			UpdateLoops();
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			var partitioner = Partitioner.Create(0, VertexIDs.Length);

			var edMesh = GetEdMesh();
			UMXParallel.ForEach(partitioner, (range, loopState) =>
			{
				for (int i = range.Item1; i < range.Item2; i++)
				{
					var vertexHelper = new EdVertexHelper(edMesh, VertexIDs[i]);
					vertexHelper.Pos = OriginalPositions[i];
				}
			});

			InvalidateData();
			UpdateLoops();
		}

		internal virtual void InvalidateData()
		{
			foreach (var faceId in FaceNormalUpdateIDs)
			{
				GetEdMesh().MeshCache.MarkHintFace(faceId, EdFaceHint.Plane | EdFaceHint.BoundBox);
			}
		}

		protected void UpdateLoops()
		{
			var edMesh = GetEdMesh();
			edMesh.MeshCache.MarkHintLoops(LoopIDs, EdLoopHint.All);
		}
	}
}
