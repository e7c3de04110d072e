/*
 * An undoable command that removes the vertices, edges and faces listed in its
 * ElemSelectionCommand base from both the mesh selection and the UV selection. Execute saves the
 * original selection first and then refreshes selection and soft selection. Undo restores the
 * saved selection and refreshes soft selection.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ElemDeselectionCommand : ElemSelectionCommand
    {
        private void DeselectVertices(int[] vertexIDs)
        {
            foreach(var vertexID in vertexIDs)
            {
                GetSelection().DeselectVertex(vertexID);
                GetSelection().DeselectVertexUV(vertexID);
            }
        }

        private void DeselectEdges(int[] edgeIDs)
        {
            foreach (var edgeID in edgeIDs)
            {
                GetSelection().DeselectEdge(edgeID);
                GetSelection().DeselectEdgeUV(edgeID);
            }
        }

        private void DeselectFaces(int[] faceIDs)
        {
            foreach (var faceID in faceIDs)
            {
                GetSelection().DeselectFace(faceID);
                GetSelection().DeselectFaceUV(faceID);
            }
        }

        private void Deselect()
        {
            // All three arrays must be non-null, because a foreach over null throws.
            DeselectVertices(VertexIDs);
            DeselectEdges(EdgeIDs);
            DeselectFaces(FaceIDs);
        }


        /// <summary>
        /// The base OnExecute is not called, so only deselection happens here.
        /// </summary>
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            StoreOriginalElementIDs();

            Deselect();

            UpdateSelection();
            UpdateSoftSelection();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            RevertSelection();
            UpdateSoftSelection();
        }

        public ElemDeselectionCommand() : base() { }
        public ElemDeselectionCommand(RenderableElemIDs inDeselectedElems) : base(inDeselectedElems) { }
    }
}
