/*
 * Modifier that reduces the polygon count of its input mesh while keeping its shape, with an
 * optional edge overlay of the result. Its settings live in one Properties struct. Each public
 * accessor reads a field of that struct and writes it through SetField, and InvokeBuild carries a
 * DependencyProperty attribute for each of the nine accessors. Both Operate overloads pass the
 * input mesh, modifierMesh and the settings to DecimateImpl.Decimate and invalidate the result's
 * cache. When PreviewOverlay is on, they also store the result in DecimateModifierCache for Render
 * to draw. AdditionalCheck widens the build hint to include All.
 */
using System;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Mesh Decimatation is the process of reducing the polygon count on an existing mesh while preserving the overall mesh shape.
    /// </summary>
    [Serializable]
    [UMXModifier(
        DocumentUrl = "modeling/decimate-modifier")]
    [Priority(20)]
    [UMPropertyGroup]
    public class DecimateModifier : OperatorModifier
    {

        #region Properties
        /// <summary>
        /// Object that contains properties data.
        /// You can access them directly.
        /// </summary>
        public Properties properties = new Properties { PreserveBorderEdges = true, MaxIterationCount = 100, Agressiveness = 7.0f, Ratio = 0.5f };
        /// <summary>
        /// Serializable value type holding all decimation settings. The accessors below write into
        /// the field in place by ref, and each one maps to exactly one member here.
        /// </summary>
        [Serializable]
        public struct Properties
        {
            public bool PreserveBorderEdges;
            public bool PreserveUVSeamEdges;
            public bool PreserveUVFoldoverEdges;
            public bool PreserveSurfaceCurvature;
            public bool EnableSmartLink;
            public int MaxIterationCount;
            public float Agressiveness;
            public float Ratio;
            public bool PreviewOverlay;
        }

        /// <summary>
        /// Marks the mesh dirty with the Move hint and rebuilds; the null-conditional call skips
        /// the build when no modeler is available.
        /// </summary>
        [DependencyProperty(nameof(PreserveBorderEdges))]
        [DependencyProperty(nameof(PreserveUVSeamEdges))]
        [DependencyProperty(nameof(PreserveUVFoldoverEdges))]
        [DependencyProperty(nameof(PreserveSurfaceCurvature))]
        [DependencyProperty(nameof(EnableSmartLink))]
        [DependencyProperty(nameof(MaxIterationCount))]
        [DependencyProperty(nameof(Agressiveness))]
        [DependencyProperty(nameof(Ratio))]
        [DependencyProperty(nameof(PreviewOverlay))]
        [SupressWarning]
        private void InvokeBuild()
        {
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Move);
            GetModeler()?.Build();
        }
        #region Accessoers
        /// <summary>
        /// sets if the border edges should be preserved
        /// </summary>
        [UMProperty(DefaultValue = true, Comment = "sets if the border edges should be preserved")]
        public bool PreserveBorderEdges
        {
            get
            {
                return properties.PreserveBorderEdges;
            }
            set
            {
                // Writes go through SetField on the struct field by ref; assigning
                // properties.PreserveBorderEdges directly skips that call, and the same holds for
                // every accessor here.
                this.SetField(ref properties.PreserveBorderEdges, value);
            }
        }

        /// <summary>
        /// sets If surface curvature should be preserved
        /// </summary>
        [UMProperty(DefaultValue = false, Comment = "sets If surface curvature should be preserved")]
        public bool PreserveSurfaceCurvature
        {
            get
            {
                return properties.PreserveSurfaceCurvature;
            }
            set
            {
                this.SetField(ref properties.PreserveSurfaceCurvature, value);
            }
        }

        /// <summary>
        /// sets if a feature for smarter vertex linking should be enabled, reducing artifacts in the decimated result at the cost of a slightly more expensive initialization by treating vertices at the same position as the same vertex while separating the attributes.
        /// </summary>
        [UMProperty(DefaultValue = false, Comment = "sets if a feature for smarter vertex linking should be enabled, reducing artifacts in the decimated result at the cost of a slightly more expensive initialization by treating vertices at the same position as the same vertex while separating the attributes.")]
        public bool EnableSmartLink
        {
            get
            {
                return properties.EnableSmartLink;
            }
            set
            {
                this.SetField(ref properties.EnableSmartLink, value);
            }
        }
        /// <summary>
        /// sets if the UV seam edges should be preserved
        /// </summary>
        [UMProperty(DisplayName = "  Preserve UVSeam Edges", DefaultValue = false, Comment = "sets if the UV seam edges should be preserved")]
        public bool PreserveUVSeamEdges
        {
            get
            {
                return properties.PreserveUVSeamEdges;
            }
            set
            {
                this.SetField(ref properties.PreserveUVSeamEdges, value);
            }
        }

        /// <summary>
        /// sets if the UV foldover edges should be preserved
        /// </summary>
        [UMProperty(DisplayName = "  Preserve UVFoldover Edges", DefaultValue = false, Comment = "sets if the UV foldover edges should be preserved")]
        public bool PreserveUVFoldoverEdges
        {
            get
            {
                return properties.PreserveUVFoldoverEdges;
            }
            set
            {
                this.SetField(ref properties.PreserveUVFoldoverEdges, value);
            }
        }

        /// <summary>
        /// sets the maximum iteration count. Higher number is more expensive but can bring you closer to your target quality.Sometimes a lower maximum count might be desired in order to lower the performance cost.
        /// </summary>
        [UMProperty(DefaultValue = 100, Comment = "sets the maximum iteration count. Higher number is more expensive but can bring you closer to your target quality.Sometimes a lower maximum count might be desired in order to lower the performance cost.")]
        [ValidationRange(1, 100)]
        public int MaxIterationCount
        {
            get
            {
                return properties.MaxIterationCount;
            }
            set
            {
                this.SetField(ref properties.MaxIterationCount, value);
            }
        }

        /// <summary>
        /// sets the agressiveness of the mesh simplification. Higher number equals higher quality, but more expensive to run.
        /// </summary>
        [UMProperty(DefaultValue = 7.0f, Comment = "sets the agressiveness of the mesh simplification. Higher number equals higher quality, but more expensive to run.")]
        [ValidationRange(0.01f, 10.0f)]
        public float Agressiveness
        {
            get
            {
                return properties.Agressiveness;
            }
            set
            {
                this.SetField(ref properties.Agressiveness, value);
            }
        }

        /// <summary>
        /// Declared range is 0 to 1; the field initializer above starts it at 0.5.
        /// </summary>
        [UMProperty(DefaultValue = 0.7f)]
        [ValidationRange(0, 1)]
        public float Ratio
        {
            get
            {
                return properties.Ratio;
            }
            set
            {
                this.SetField(ref properties.Ratio, value);
            }
        }

        /// <summary>
        /// The field initializer leaves this false, so no overlay is built until it is turned on.
        /// </summary>
        [UMProperty(DefaultValue = true)]
        public bool PreviewOverlay
        {
            get
            {
                return properties.PreviewOverlay;
            }
            set
            {
                this.SetField(ref properties.PreviewOverlay, value);
            }
        }
        #endregion
        #endregion
        #region Methods
        /// <summary>
        /// bTopologyChanged and hint are passed by ref but left unchanged here.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            // The input mesh goes in together with modifierMesh, an inherited field, and the
            // current settings; the returned mesh is what the stack continues with.
            EdMesh decimatedMesh = DecimateImpl.Decimate(inputMesh, modifierMesh, properties);

            // Invalidated before the overlay reads it or the caller uses it.
            decimatedMesh.InvalidateCache();

            if(properties.PreviewOverlay)
            {
                BuildOverlayMesh(decimatedMesh);
            }

            return decimatedMesh;
        }
        #region Overlay
        /// <summary>
        /// Holds the mesh the overlay draws; it is refreshed on each Operate while PreviewOverlay
        /// is on.
        /// </summary>
        private DecimateModifierCache decimateCache = new DecimateModifierCache();
        public DecimateModifierCache DecimateCache { get { return this.decimateCache; } }

        private void BuildOverlayMesh(EdMesh decimatedMesh)
        {
            // Init recreates the drawing helper only if it is missing; Build then stores the
            // modeler and the mesh.
            DecimateCache.Init();
            DecimateCache.Build(GetModeler(), decimatedMesh);
        }
        /// <summary>
        /// Remembers the last decimated mesh and its modeler, and draws that mesh's edges on
        /// request. Build only stores state and sets the draw mode; nothing is drawn until Render
        /// is called.
        /// </summary>
        public class DecimateModifierCache
        {
            private EditorMeshes editorMeshes = new EditorMeshes();
            private CyneZaEditableMesh modeler;
            private EdMesh edMesh;
            public void Init()
            {
                // Recreates the helper only when it is null, so an existing one keeps its mode.
                if (this.editorMeshes == null)
                {
                    this.editorMeshes = new EditorMeshes();
                }
            }
            public void Build(CyneZaEditableMesh modeler, EdMesh mesh)
            {
                this.modeler = modeler;
                this.edMesh = mesh;
                this.editorMeshes.SetMode(EditorMeshes.DrawMode.Edge, EditorMeshes.DrawMode.None);
            }

            public void Render(EdElemSelection edElemSelection)
            {
                // Until Build has run with a modeler and a mesh, Render draws nothing.
                if (this.modeler == null || edMesh == null || editorMeshes == null)
                    return;
                // Colors, thicknesses and vertex size come from OverlayEdMeshSettings, and the
                // four trailing flags are all false.
                editorMeshes.SetOverlaySettings(OverlayEdMeshSettings.VertexColor, OverlayEdMeshSettings.EdgeColor, OverlayEdMeshSettings.HighlightColor, OverlayEdMeshSettings.SelectedColor,
                    OverlayEdMeshSettings.SeamColor, OverlayEdMeshSettings.SharpEdgeColor, OverlayEdMeshSettings.WireframeThick, OverlayEdMeshSettings.SelectedWireframeThick, OverlayEdMeshSettings.VertexOverlaySize,
                    false,false,false,false);
                // Draws in world space using the modeler's local-to-world matrix.
                editorMeshes.Render(modeler.transform.localToWorldMatrix, edMesh, edElemSelection);
            }
        }
        #endregion Overlay

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            // ORs in EdBuildHint.All, so after this call the hint carries every flag of All,
            // whatever it held before.
            hint |= EdBuildHint.All;
        }

        /// <summary>
        /// Same steps as the other overload, for callers that pass the hint by value.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            EdMesh decimatedMesh = DecimateImpl.Decimate(inputMesh, modifierMesh, properties);

            decimatedMesh.InvalidateCache();
            
            if(properties.PreviewOverlay)
            {
                BuildOverlayMesh(decimatedMesh);
            }
            return decimatedMesh;
        }

        /// <summary>
        /// Public counterpart of InvokeBuild; unlike it, this calls Build without a null check, so
        /// it needs a modeler.
        /// </summary>
        public void Build()
        {
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Move);
            GetModeler().Build();
        }
        #endregion
    }
}
