/*
 * An undoable command that replaces the selection of an editable mesh with the vertices, edges and
 * faces it holds, in the mesh and in the UV view alike (the reverse of ElemDeselectionCommand).
 * With no IDs it clears the selection. Execute saves the original selection first, so Undo can
 * restore it through RevertSelection.
 */
using System.Linq;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class ElemSelectionCommand : ElemSelectionCommandCommon
    {
        [field: SerializeField]
        public int[] VertexIDs { get; set; } = new int[0];

        [field: SerializeField]
        public int[] EdgeIDs { get; set; } = new int[0];

        [field: SerializeField]
        public int[] FaceIDs { get; set; } = new int[0];

        [field: SerializeField]
        public int[] SoftVertexIDs { get; set; } = new int[0];

        [field: SerializeField]
        public float[] SoftVertexWeights { get; set; } = new float[0];

        public ElemSelectionCommand()
        {
        }

        public ElemSelectionCommand(RenderableElemIDs inSelectedElems)
        {
            VertexIDs = inSelectedElems.vertexIDs.ToArray();
            EdgeIDs = inSelectedElems.edgeIDs.ToArray();
            FaceIDs = inSelectedElems.faceIDs.ToArray();
            SoftVertexIDs = inSelectedElems.softVertexIDs.ToArray();
            SoftVertexWeights = inSelectedElems.softVertexWeights.ToArray();
        }

        private void Select()
        {
            EdElemSelection selection = GetSelection();
            selection.DeselectAll();

            foreach (int vertexID in VertexIDs)
            {
                selection.SelectVertex(vertexID);
                selection.SelectVertexUV(vertexID);
            }

            foreach (int edgeID in EdgeIDs)
            {
                selection.SelectEdge(edgeID);
                selection.SelectEdgeUV(edgeID);
            }

            foreach (int faceID in FaceIDs)
            {
                selection.SelectFace(faceID);
                selection.SelectFaceUV(faceID);
            }

            for (int i = 0; i < SoftVertexIDs.Length && i < SoftVertexWeights.Length; i++)
            {
                selection.GetSoftSelectedDistance()[SoftVertexIDs[i]] = SoftVertexWeights[i];
            }
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            StoreOriginalElementIDs();
            Select();
            UpdateSelection();
            UpdateSoftSelection();
            base.OnExecute(commandContext);
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            RevertSelection();
            UpdateSoftSelection();
        }
    }
}
