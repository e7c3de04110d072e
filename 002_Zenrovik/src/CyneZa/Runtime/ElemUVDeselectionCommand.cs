/*
 * An obsolete command that, when executed, records the current element IDs and then removes this
 * command's vertex, edge and face IDs from the selection one by one. Undo reverts the selection to
 * what was recorded.
 */
using System;

namespace Zenrovik.CyneZa.Runtime
{
	[Obsolete("Selection - Substract 사용")]
	public class ElemUVDeselectionCommand : ElemSelectionCommand
	{
		public ElemUVDeselectionCommand()
		{
		}

		public ElemUVDeselectionCommand(RenderableElemIDs inDeselectedElems)
			: base(inDeselectedElems)
		{
		}


		void DeselectVertices(int[] vertexIDs)
		{
			foreach (int id in vertexIDs)
			{
				GetSelection().DeselectVertex(id);
			}
		}

		void DeselectEdges(int[] edgeIDs)
		{
			foreach (int id in edgeIDs)
			{
				GetSelection().DeselectEdge(id);
			}
		}

		void DeselectFaces(int[] faceIDs)
		{
			foreach (int id in faceIDs)
			{
				GetSelection().DeselectFace(id);
			}
		}

		void DeselectUVs(int[] uvIDs)
		{
			foreach (int id in uvIDs)
			{
				GetSelection().DeselectUV(id);
			}
		}

		void Deselect()
		{
			DeselectVertices(VertexIDs);
			DeselectEdges(EdgeIDs);
			DeselectFaces(FaceIDs);
		}

		protected override void OnExecute(UMXCommandContext commandContext)
		{
			// Recording must come before deselecting so that RevertSelection on undo can return to
			// the state before execution.
			StoreOriginalElementIDs();
			Deselect();
		}

		protected override void OnUndo(UMXCommandContext commandContext)
		{
			RevertSelection();
		}
	}
}
