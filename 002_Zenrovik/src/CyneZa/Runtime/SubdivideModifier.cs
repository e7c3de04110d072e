/*
 * Stack modifier that passes its input mesh, level, boundary and UV interpolation and smoothing
 * flag to SubdivideImpl.SubdivideDLL. It can also build an edge overlay of the result for the
 * scene view. Changing any of the four build settings marks indices dirty and asks the modeler to
 * rebuild. AdditionalCheck then either discards the cached state in modifierCache and re-points it
 * at an emptied modifierMesh, or keeps it and widens the hint to positions and UVs.
 */
using System;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using UMX3rdParty.OpenSubdiv;
using UnityEngine;
using UnityEngine.Assertions;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMXModifier(DocumentUrl = "modeling/subdivide-modifier")]
    [PriorityAttribute(90)]
    [UMPropertyGroup(typeof(SubdivideModifier))]
    public class SubdivideModifier : OperatorModifier
    {
        [SerializeField]
        int Level;

        [SerializeField]
        private OpenSubdiv.VtxBoundaryInterpolation interpolation = OpenSubdiv.VtxBoundaryInterpolation.EdgeOnly;

        [SerializeField]
        private OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation;

        [SerializeField]
        private bool autoSmoothingGroup = true;

        [SerializeField]
        private bool previewOverlay = true;

        /// <summary>
        /// Carries the mesh and openSubdivID between builds; an openSubdivID of -1 is treated as
        /// having no cached state.
        /// </summary>
        private SubdivideModifierCache modifierCache = new SubdivideModifierCache();

        /// <summary>
        /// Created lazily by BuildOverlay, so GetEditorMeshes returns null until the first overlay
        /// build.
        /// </summary>
        private EditorMeshes subdividedEditorMeshes;

        [UMProperty]
        [ValidationSet(0, 1, 2, 3, 4, 5)]
        [UMMetadata("independentCommand", true)]
        [SelectionGridEditor(ColumnCount = 6)]
        public int SubdivisionLevel { get => Level; set => SetField(ref Level, value); }

        /// <summary>
        /// Writes the backing fields directly, without going through the property setters or
        /// SetField.
        /// </summary>
        internal void SetModifierData(int level, OpenSubdiv.VtxBoundaryInterpolation interpolation, OpenSubdiv.FVarLinearInterpolation fVarLinearInterpolation, bool autoSmoothingGroup)
        {
            this.Level = level;
            this.interpolation = interpolation;
            this.fVarLinearInterpolation = fVarLinearInterpolation;
            this.autoSmoothingGroup = autoSmoothingGroup;
        }

        [UMProperty(DefaultValue = OpenSubdiv.VtxBoundaryInterpolation.EdgeOnly)]
        public OpenSubdiv.VtxBoundaryInterpolation Interpolation { get => interpolation; set => SetField(ref interpolation, value); }

        [UMProperty(DisplayName = "UV Interpolation")]
        public OpenSubdiv.FVarLinearInterpolation LinearInterpolation { get => fVarLinearInterpolation; set => SetField(ref fVarLinearInterpolation, value); }

        [UMProperty]
        public bool AutoSmoothingGroup { get => autoSmoothingGroup; set => SetField(ref autoSmoothingGroup, value); }

        [UMProperty]
        [AffectsSceneView]
        public bool PreviewOverlay { get => previewOverlay; set => SetField(ref previewOverlay, value); }

        public override EditorMeshes GetEditorMeshes()
        {
            return subdividedEditorMeshes;
        }

        [OnPropertyChanged(nameof(SubdivisionLevel))]
        [OnPropertyChanged(nameof(Interpolation))]
        [OnPropertyChanged(nameof(LinearInterpolation))]
        [OnPropertyChanged(nameof(AutoSmoothingGroup))]
        private void InvokeBuild()
        {
            SetDirty(false, EdBuildHint.Indices); // 이전 이벤트를 제거하기 때문에 dirty는 필요 없지만 미래를 위해서 무조건 indices로 잡힐 수 있도록...
            GetModeler()?.Build(false);
        }

        [OnPropertyChanged(nameof(PreviewOverlay))]
        private void OnPreviewOverlayChanged()
        {
            // Rebuilds the overlay from modifierMesh without running Operate again.
            BuildOverlay(modifierMesh);
        }

        private void BuildOverlay(EdMesh subdividedMesh)
        {

            if (subdividedEditorMeshes == null)
            {
                subdividedEditorMeshes = new EditorMeshes();
            }
            // With PreviewOverlay off the draw mode is None, so the overlay object still exists
            // but draws nothing.
            subdividedEditorMeshes.SetMode(PreviewOverlay ? EditorMeshes.DrawMode.Edge : EditorMeshes.DrawMode.None, EditorMeshes.DrawMode.None);
            subdividedEditorMeshes.Build(subdividedMesh, null);

        }

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            // Takes the full reset when Indices is set, when the hint is All, or when no cache
            // exists yet: the cache is destroyed and modifierMesh is emptied and reattached.
            // Otherwise the cached topology is kept, and Positions and UVs are added to the hint.
            if ((hint & EdBuildHint.Indices) == EdBuildHint.Indices || hint == EdBuildHint.All || modifierCache.edMesh == null || modifierCache.openSubdivID == -1)
            {
                modifierCache.Destroy();
                modifierMesh.Empty();
                modifierMesh.AllowsBuildingAdjacency = true;
                modifierCache.edMesh = modifierMesh;
            }
            else
            {
                hint |= EdBuildHint.Positions | EdBuildHint.UVs;
            }
        }

        public override void ResetCache()
        {
            base.ResetCache();
            modifierCache.Destroy();
            modifierMesh.Empty();
            modifierMesh.AllowsBuildingAdjacency = true;
            modifierCache.edMesh = modifierMesh;
        }

        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            EdMesh subdivided = SubdivideImpl.SubdivideDLL(inputMesh, modifierCache, Level, interpolation, fVarLinearInterpolation, autoSmoothingGroup);
            // Marks every cache hint on the result, so all of its cached data counts as changed
            // for whatever consumes it.
            subdivided.MeshCache.MarkAllHintsAll();
            if (PreviewOverlay)
                BuildOverlay(subdivided);

            return subdivided;
        }

        /// <summary>
        /// Runs the same steps as the overload above, for callers that pass the hint by value.
        /// </summary>
        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            EdMesh subdivided = SubdivideImpl.SubdivideDLL(inputMesh, modifierCache, Level, interpolation, fVarLinearInterpolation, autoSmoothingGroup);
            subdivided.MeshCache.MarkAllHintsAll();
            if (PreviewOverlay)
                BuildOverlay(subdivided);

            return subdivided;
        }
    }
}
