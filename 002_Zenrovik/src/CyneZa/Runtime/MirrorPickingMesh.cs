/*
 * Gives element picking and overlay rendering a mesh other than the modeler's own: an input EdMesh
 * supplied by a modifier, paired with that modifier's modeler for the transform. SetEdMesh must
 * run before picking or rendering, because it stores the mesh and builds the editor meshes that
 * GetPickingMesh and Render read. The editor meshes are a private field without SerializeField, so
 * Unity serialization does not keep them and SetEdMesh has to build them again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Zenrovik.UModeler;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class MirrorPickingMesh : IElemPickerMethods
    {
        public CyneZaEditableMesh GetModeler()
        {
            return modeler;
        }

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

        /// <summary>
        /// Picking on this mesh ignores animation.
        /// </summary>
        bool IElemPickerMethods.ApplyAnimation => false;

        public List<int> OnlyVertices => GetEdMesh().MeshCache.OnlyVertices;
        public List<int> OnlyEdges => GetEdMesh().MeshCache.OnlyEdges;

        private EditorMeshes editorMeshes = new EditorMeshes();
        [SerializeField]
        private EdMesh mesh;
        [SerializeField]
        private CyneZaEditableMesh modeler;

        public Mesh GetPickingMesh()
        {
            // Null when the editor meshes or their face mesh are not available.
            return editorMeshes?.GetEditorMesh(EditorMeshes.EditorMeshIndex.Face)?.editorMesh;
        }

        public EdBuildVersion GetBuildVersion()
        {
            return mesh.BuildVersion;
        }

        public void SetModifier(UMXModifier modifier)
        {
            // Only the modeler is kept from the modifier; it supplies the transform used by GetTM
            // and Render.
            this.modeler = modifier.GetModeler();
        }

        /// <summary>
        /// Picks on the mirror's input mesh: binds it with the modifier's selection and rebuilds the
        /// editor meshes that picking reads.
        /// </summary>
        public void SetEdMesh(UMXModifier modifier, EdMesh inputMesh, EdElemSelection selection)
        {
            SetModifier(modifier);
            mesh = inputMesh;
            // With a null mesh or selection, the previously built editor meshes stay as they were.
            if (mesh != null && selection != null)
            {
                selection.SetEdMesh(mesh);
                editorMeshes.Build(mesh, selection);
            }
        }

        public void Render(EdElemSelection edElemSelection)
        {
            var edMesh = GetEdMesh();
            if (edMesh != null)
            {
                var em = GetEditorMeshes();
                // Colors and sizes are read from OverlayEdMeshSettings again on every render.
                em.SetOverlaySettings(OverlayEdMeshSettings.VertexColor,
                    OverlayEdMeshSettings.EdgeColor,
                    OverlayEdMeshSettings.HighlightColor,
                    OverlayEdMeshSettings.SelectedColor,
                    OverlayEdMeshSettings.SeamColor,
                    OverlayEdMeshSettings.SharpEdgeColor,
                    OverlayEdMeshSettings.WireframeThick,
                    OverlayEdMeshSettings.SelectedWireframeThick,
                    OverlayEdMeshSettings.VertexOverlaySize,
                    false,
                    false,
                    false,
                    false);
                
                if (GetEditorMeshes() != null)
                {
                    // Draws with the modeler's local-to-world matrix, so the input mesh appears
                    // where the modeler is.
                    GetEditorMeshes().Render(GetTM().localToWorldMatrix, edMesh, edElemSelection);
                }
            }
        }
    }
}
