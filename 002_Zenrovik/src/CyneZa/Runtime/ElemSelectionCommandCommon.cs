/*
 * Base for selection commands that snapshots the current vertex, edge, face, loop and UV selection
 * plus the soft-selection weights, and can rebuild the selection from that snapshot.
 * StoreOriginalElementIDs has to run before RevertSelection, which reads the stored arrays and
 * fails on them if they are still null. Execution itself only flags the modeler dirty, and the
 * soft-selection settings are handed to the selection when UpdateSoftSelection is called.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
	public abstract class ElemSelectionCommandCommon : UMXModelerCommandBase
	{
		[field: SerializeField]
		public int[] OriginalVertexIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public int[] OriginalEdgeIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public int[] OriginalFaceIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public int[] OriginalLoopIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public int[] OriginalUVIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public bool IsSoftSelection
		{
			get;
			set;
		}

		[field: SerializeField]
		public AnimationCurve SoftSelectionCurve
		{
			get;
			set;
		}

		[field: SerializeField]
		public float SelectionRange
		{
			get;
			set;
		}

		[field: SerializeField]
		public int[] OriginalSoftVertexIDs
		{
			get;
			private set;
		}

		[field: SerializeField]
		public float[] OriginalSoftVertexWeights
		{
			get;
			private set;
		}

		public override UMXCommandModificationType ModificationType
		{
			get
			{
				return UMXCommandModificationType.Selection;
			}
		}

		/// <summary>
		/// Marks the modeler dirty with the Selection modification type and this command's build
		/// hint; no selection data is changed here.
		/// </summary>
		protected override void OnExecute(UMXCommandContext commandContext)
		{
			GetModeler().SetDirty(ModificationType, BuildHint, GetEdMesh());
		}

		protected void StoreOriginalElementIDs()
		{
			EdElemSelection selection = GetSelection();
			Dictionary<int, float> softSelectedDistance = selection.GetSoftSelectedDistance();
			OriginalVertexIDs = selection.GetSelectedVertexIDs().ToArray();
			OriginalEdgeIDs = selection.GetSelectedEdgeIDs().ToArray();
			OriginalFaceIDs = selection.GetSelectedFaceIDs().ToArray();
			OriginalLoopIDs = selection.GetSelectedLoopIDs().ToArray();
			OriginalUVIDs = selection.GetSelectedUVIDs().ToArray();
			// Keys and Values of one dictionary enumerate in matching order, so index i of both
			// arrays refers to the same vertex.
			OriginalSoftVertexIDs = softSelectedDistance.Keys.ToArray();
			OriginalSoftVertexWeights = softSelectedDistance.Values.ToArray();
		}

		protected void RevertSelection()
		{
			EdElemSelection selection = GetSelection();
			// Clearing first makes the restore exact; otherwise elements selected after the
			// snapshot would stay selected.
			selection.DeselectAll();
			foreach (int vertexID in OriginalVertexIDs)
			{
				selection.SelectVertexOnly(vertexID);
			}
			foreach (int edgeID in OriginalEdgeIDs)
			{
				selection.SelectEdgeOnly(edgeID);
			}
			foreach (int faceID in OriginalFaceIDs)
			{
				selection.SelectFaceOnly(faceID);
			}
			foreach (int uvid in OriginalUVIDs)
			{
				selection.SelectUVOnly(uvid);
			}
			foreach (int loopID in OriginalLoopIDs)
			{
				selection.SelectLoopOnly(loopID);
			}
			for (int i = 0; i < OriginalSoftVertexIDs.Length; i++)
			{
				int key = OriginalSoftVertexIDs[i];
				float value = OriginalSoftVertexWeights[i];
				// Dictionary.Add throws on an existing key, so none of these vertices may already
				// be in the soft-selection map at this point.
				selection.GetSoftSelectedDistance().Add(key, value);
			}
			// A single selection update runs after all elements have been re-added.
			UpdateSelection();
		}

		protected void UpdateSelection()
		{
			GetSelection().UpdateSelection();
		}

		protected void UpdateSoftSelection()
		{
			GetSelection().UpdateSoftSelection(IsSoftSelection, SoftSelectionCurve, SelectionRange);
		}
	}
}
