/*
 * Provides a one-vertex EdMesh for a linear array modifier's pickable point, together with editor
 * meshes used to draw and pick it. Init empties or creates the mesh, binds the modifier and adds a
 * vertex at the origin; position reads and writes then address vertex 0. A selection update
 * rebuilds the editor meshes, Render draws them with the modeler's transform after syncing overlay
 * colours and sizes, and Invalidate clears the mesh cache and recomputes loop positions and UVs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public class LinearArrayPickingMesh : IElemPickerMethods
    {
        #region Variables

        /// <summary>
        /// This field is private and not marked SerializeField, so Unity does not serialize it;
        /// InitOverlay recreates it when it is null.
        /// </summary>
        EditorMeshes editorMeshes = new EditorMeshes();

        [SerializeField]
        EdMesh mesh;

        [SerializeField]
        LinearArrayModifier arrayModifier;

        [SerializeField]
        CyneZaEditableMesh modeler;

        public EdElemSelection edElemSelection;

        #endregion

        #region Utility

        public Transform GetTM() => modeler.transform;

        public EdMesh GetEdMesh() => mesh;

        public EditorMeshes GetEditorMeshes() => editorMeshes;

        /// <summary>
        /// The modifier is stored only once the mesh exists, which is why Init creates the mesh
        /// before calling this; the modeler is taken in either case.
        /// </summary>
        public void SetModifier(LinearArrayModifier modifier)
        {
            modeler = modifier.GetModeler();

            if (mesh != null)
                arrayModifier = modifier;
        }

        bool IElemPickerMethods.ApplyAnimation => false;

        /// <summary>
        /// Both lists are null when there is no mesh, rather than throwing.
        /// </summary>
        public List<int> OnlyVertices => GetEdMesh()?.MeshCache.OnlyVertices;
        public List<int> OnlyEdges => GetEdMesh()?.MeshCache.OnlyEdges;

        public EdBuildVersion GetBuildVersion() => mesh.BuildVersion;

        public void UpdateSelection(EdElemSelection selection)
        {
            if (selection != null)
            {
                edElemSelection = selection;
                GetEditorMeshes().Build(GetEdMesh(), edElemSelection);
            }
        }

        /// <summary>
        /// When a selection is present, the face overlay is rebuilt on every call; the result is
        /// null when no face editor mesh exists.
        /// </summary>
        public Mesh GetPickingMesh()
        {
            if (edElemSelection != null)
            {
                GetEditorMeshes().BuildFace(GetEdMesh(), edElemSelection);
            }

            return GetEditorMeshes().GetEditorMesh(EditorMeshes.EditorMeshIndex.Face)?.editorMesh;
        }

        public void Init(LinearArrayModifier modifier)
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

            // GetPos(0), UpdatePosition and CopyPoint assume this vertex has ID 0.
            mesh.CreateVertex(Vector3.zero);
        }

        public Vector3 GetPos(int vertexID) => GetEdMesh().VertexPool.GetPos(vertexID);

        public void UpdatePosition(Vector3 position) => GetEdMesh().VertexPool.SetPos(0, position);

        public void CopyPoint(ref Vector3 point)
        {
            point = GetPos(0);
        }

        public void Build()
        {
        }

        #endregion

        public void InitOverlay()
        {
            if (editorMeshes == null)
            {
                editorMeshes = new EditorMeshes();
            }

            GetEditorMeshes().SetMode(EditorMeshes.DrawMode.Vertex | EditorMeshes.DrawMode.Edge,
                EditorMeshes.DrawMode.Vertex);
        }

        public void Render(EdElemSelection edElemSelection)
        {
            // Overlay colours, thicknesses and vertex size are copied from the shared settings on
            // every render, so changes to those settings apply on the next draw; the four trailing
            // flags are passed as false.
            if (GetEdMesh() != null)
            {
                // sync preferences
                GetEditorMeshes().SetOverlaySettings(
                    OverlayEdMeshSettings.VertexColor,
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
                    false
                );

                if (GetEditorMeshes() != null)
                {
                    GetEditorMeshes().Render(
                        GetTM().localToWorldMatrix,
                        GetEdMesh(),
                        edElemSelection
                    );
                }
            }
        }

        public void Invalidate()
        {
            if (GetEdMesh() != null)
            {
                GetEdMesh().InvalidateCache();
                GetEdMesh().UpdateAllLoopPosNormalUVs(EdBuildHint.Positions | EdBuildHint.UVs);
            }
        }
    }
}
