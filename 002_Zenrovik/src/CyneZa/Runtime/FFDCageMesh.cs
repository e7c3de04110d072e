/*
 * Holds an EdMesh that serves as a free-form deformation cage: Init fills it with a cubic grid of
 * control points and quad faces, EditorMeshes turns it into overlay and picking geometry, and
 * IElemPickerMethods exposes it to picking code. GetTM and Build rely on modeler and ffdModifier,
 * which SetModifier sets; Init calls SetModifier only after the mesh exists, so both fields are
 * filled after Init. The editorMeshes field is not serialized, and InitOverlay recreates it when
 * it is null.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.Rendering;

namespace Zenrovik.CyneZa.Runtime
{
	[Serializable]
	public class FFDCageMesh : IElemPickerMethods
	{
		[SerializeField]
		private CyneZaEditableMesh modeler;

		private EditorMeshes editorMeshes = new EditorMeshes();

		[SerializeField]
		private EdMesh mesh;

		[SerializeField]
		private FFDModifier ffdModifier;

		public EdElemSelection edElemSelection;


		public Transform GetTM()
		{
			return modeler.transform;
		}

		public EdMesh GetEdMesh()
		{
			return mesh;
		}

		public EditorMeshes GetEditorMeshes()
		{
			return editorMeshes;
		}

		bool IElemPickerMethods.ApplyAnimation { get { return false; } }

		public List<int> OnlyVertices { get { return GetEdMesh()?.MeshCache?.OnlyVertices; } }
		public List<int> OnlyEdges { get { return GetEdMesh()?.MeshCache?.OnlyEdges; } }

		public EdBuildVersion GetBuildVersion()
		{
			return mesh.BuildVersion;
		}

		/// <summary>
		/// The face mesh is rebuilt only when a selection has been stored; otherwise the last built
		/// mesh is returned.
		/// </summary>
		public Mesh GetPickingMesh()
		{
			if (edElemSelection != null)
			{
				GetEditorMeshes().BuildFace(GetEdMesh(), edElemSelection);
			}
			return GetEditorMeshes().GetEditorMesh(EditorMeshes.EditorMeshIndex.Face).editorMesh;
		}

		public void SetModifier(FFDModifier modifier)
		{
			modeler = modifier.GetModeler();
			// ffdModifier is stored only once a mesh exists, while modeler is always taken from
			// the modifier.
			if (mesh != null)
				ffdModifier = modifier;
		}

		public void Init(Vector3[] points, int segment, FFDModifier modifier)
		{
			if (mesh != null)
			{
				mesh.Empty();
			}
			else
			{
				mesh = ScriptableObject.CreateInstance<EdMesh>();
			}

			SetModifier(modifier);

			for (int i = 0; i < points.Length; i++)
			{
				int vertexIndex = mesh.CreateVertex(points[i]);
				// The emptied mesh must hand out vertex IDs 0, 1, 2 in order, because the face
				// indices below assume vertex i is points[i].
				Debug.Assert(vertexIndex == i);
			}

			// A point index is a + b*segment + c*segment*segment, so points.Length is expected to
			// be segment cubed. Each of the three loops creates segment*(segment-1)^2 quads, each
			// lying in a plane where one of a, b or c is fixed. For segment 3, that is 27 points
			// and 36 faces, and the first face is {0, 3, 4, 1}.
			int area = segment * segment;
			int line = segment;
			// xForms..
			for (int i = 0; i < segment; i++)
			{
				for (int j = 0; j < segment - 1; j++)
				{
					for (int k = 0; k < segment - 1; k++)
					{
						mesh.CreateFace(new int[] { k + i * area + j * line, k + i * area + (j + 1) * line, k + 1 + i * area + (j + 1) * line, k + 1 + i * area + j * line });
					}
				}
			}
			// yForms..
			for (int i = 0; i < segment; i++)
			{
				for (int j = 0; j < segment - 1; j++)
				{
					for (int k = 0; k < segment - 1; k++)
					{
						mesh.CreateFace(new int[] { i + j * area + k * line, i + j * area + (k + 1) * line, i + (j + 1) * area + (k + 1) * line, i + (j + 1) * area + k * line });
					}
				}
			}
			// zForms..
			for (int i = 0; i < segment; i++)
			{
				for (int j = 0; j < segment - 1; j++)
				{
					for (int k = 0; k < segment - 1; k++)
					{
						mesh.CreateFace(new int[] { j + k * area + i * line, j + (k + 1) * area + i * line, j + 1 + (k + 1) * area + i * line, j + 1 + k * area + i * line });
					}
				}
			}
		}

		public void InitOverlay()
		{
			if (editorMeshes == null)
				editorMeshes = new EditorMeshes();

			GetEditorMeshes().SetMode(EditorMeshes.DrawMode.Vertex | EditorMeshes.DrawMode.Edge,
				EditorMeshes.DrawMode.Vertex);
		}

		public void CopyControlPoints(ref Vector3[] destPoints)
		{
			// Indices that are invalid or dead in the cage leave the matching destPoints entry
			// unchanged.
			for (int i = 0; i < destPoints.Length; i++)
			{
				if (GetEdMesh().VertexPool.IsValid(i) && GetEdMesh().VertexPool.IsAlive(i))
				{
					destPoints[i] = GetEdMesh().VertexPool.GetPos(i);
				}
			}
		}

		public void Build()
		{
			ffdModifier.SetDirty(false, EdBuildHint.ModelerFlag);
		}

		public void UpdateSelection(EdElemSelection selection)
		{
			if (selection != null)
			{
				edElemSelection = selection;

				GetEditorMeshes().Build(GetEdMesh(), edElemSelection);
			}
		}

		/// <summary>
		/// The parameter shadows the edElemSelection field, so the selection passed in is the one
		/// drawn.
		/// </summary>
		public void Render(EdElemSelection edElemSelection, IHandles handles)
		{
			if (GetEdMesh() != null)
			{
				handles.SetColor(Color.blue);
				// With the depth test set to Always, the cage draws on top of the model's
				// geometry.
				handles.SetZTest(CompareFunction.Always);

				GetEditorMeshes()?.SetOverlaySettings(OverlayEdMeshSettings.VertexColor, OverlayEdMeshSettings.EdgeColor
					, OverlayEdMeshSettings.HighlightColor, OverlayEdMeshSettings.SelectedColor, OverlayEdMeshSettings.SeamColor
					, OverlayEdMeshSettings.SharpEdgeColor, OverlayEdMeshSettings.WireframeThick, OverlayEdMeshSettings.SelectedWireframeThick
					, OverlayEdMeshSettings.VertexOverlaySize, false, false, false, false);
				GetEditorMeshes()?.Render(GetTM().localToWorldMatrix, GetEdMesh(), edElemSelection);
			}
		}

		public void Invalidate()
		{
			if (GetEdMesh() != null)
			{
				// The cache is cleared before loop positions and UVs are recomputed from the
				// current vertices.
				GetEdMesh().InvalidateCache();
				GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
			}
		}
	}
}
