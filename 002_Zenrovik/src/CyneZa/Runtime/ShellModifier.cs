/*
 * Modifier that wraps a mesh in a shell through ShellImpl.Shell, using inner and outer thickness
 * and a segment count, and keeps a ShellModifierCache across builds. Property setters go through
 * SetField, and the OnPropertyChanged handlers mark the mesh dirty with a build hint and ask the
 * modeler to rebuild. AdditionalCheck reads that hint against the cache to decide whether the
 * cache must be thrown away and topology rebuilt. Both Operate overloads pass the cache and a
 * topology flag to ShellImpl.Shell, and may build overlay preview meshes from the result.
 */
using System;
using Zenrovik.UModeler;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    [UMXModifier(DocumentUrl = "modeling/shell-modifier")]
    [Priority(80)]
    [UMPropertyGroup]
    public class ShellModifier : OperatorModifier
    {
        /// <summary>
        /// Inward and outward thickness, handed to ShellImpl.Shell. The properties below declare a
        /// range of 0.001 to 100 for them.
        /// </summary>
        [SerializeField] public float innerAmount = 0.001f;
        [SerializeField] public float outerAmount = 0.001f;
        /// <summary>
        /// Number of segments across the shell thickness, declared in the range 1 to 128. A change
        /// forces a full cache rebuild in AdditionalCheck.
        /// </summary>
        [SerializeField] public int segments = 1;
        /// <summary>
        /// When true, Operate also builds editor overlay meshes from the shell output into the
        /// cache.
        /// </summary>
        [SerializeField] public bool previewOverlay = false;        

        public ShellModifierCache ShellCache => shellCache;

        [ValidationRange(0.001f, 100f)]
        [UMProperty(DefaultValue = 0.001f)]
        public float InnerSize
        {
            get => innerAmount;
            set => SetField(ref innerAmount, value, nameof(InnerSize));
        }

        [ValidationRange(0.001f, 100f)]
        [UMProperty(DefaultValue = 0.001f)]
        public float OuterSize
        {
            get => outerAmount;
            set => SetField(ref outerAmount, value, nameof(OuterSize));
        }

        [ValidationRange(1f, 128f)]
        [UMProperty(DefaultValue = 1)]
        public int Segments
        {
            get => segments;
            set => SetField(ref segments, value, nameof(Segments));
        }

        [UMProperty(DefaultValue = false)]
        public bool PreviewOverlay
        {
            get => previewOverlay;
            set => SetField(ref previewOverlay, value, nameof(PreviewOverlay));
        }

        /// <summary>
        /// Widens the incoming build hint from the cache state, and copies the current settings
        /// into the cache so the next call can compare them.
        /// </summary>
        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            if(shellCache != null)
            {
                // The cache is discarded when it has no mesh yet, indices were requested, the
                // segment count differs from the cached one, or no shell vertices exist.
                if(shellCache.edMesh == null || hint.CheckHint(EdBuildHint.Indices) || shellCache.segments != segments || shellCache.shellVertices == null)
                {
                    shellCache.Destroy();
                    modifierMesh.Empty();
                    modifierMesh.AllowsBuildingAdjacency = true;
                    // Adding Indices makes the second Operate overload treat the build as a
                    // topology change.
                    hint = hint | EdBuildHint.Indices;
                }
                else if (hint.CheckHint(EdBuildHint.Positions))
                {
                    // A positions-only change leaves topology intact but also flags UVs for
                    // rebuild.
                    hint = hint | EdBuildHint.UVs;
                }

                // These values are recorded after the rebuild decision so that a segment change is
                // detected exactly once.
                shellCache.edMesh = modifierMesh;
                shellCache.segments = segments;
                shellCache.innerAmount = innerAmount;
                shellCache.outerAmount = outerAmount;
            }
        }

        private ShellModifierCache shellCache = new ShellModifierCache();

        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            // bTopologyChanged is read here and not written back, so the caller's flag is left
            // unchanged.
            var outputMesh = ShellImpl.Shell(inputMesh, shellCache, bTopologyChanged, outerAmount, innerAmount, segments);
            
            outputMesh.InvalidateCache();

            if(previewOverlay == true)
            {
                if(shellCache.editorMeshes == null)
                {
                    shellCache.editorMeshes = new EditorMeshes();
                }

                shellCache.Build(outputMesh);
            }

            return outputMesh;
        }

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            // With no topology flag available, the Indices bit of the hint stands in for it.
            var outputMesh = ShellImpl.Shell(inputMesh, shellCache, hint.CheckHint(EdBuildHint.Indices), outerAmount, innerAmount, segments);

            outputMesh.InvalidateCache();

            if (previewOverlay == true)
            {
                if(shellCache.editorMeshes == null)
                {
                    shellCache.editorMeshes = new EditorMeshes();
                }

                shellCache.Build(outputMesh);
            }

            return outputMesh;
        }

        [OnPropertyChanged(nameof(InnerSize))]
        [OnPropertyChanged(nameof(OuterSize))]
        private void InvokePositionBuild()
        {
            // Thickness edits dirty only positions, normals and UVs, not indices, so
            // AdditionalCheck can keep the cache.
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Positions | EdBuildHint.Normals | EdBuildHint.UVs);
            GetModeler()?.Build(false);
        }

        [OnPropertyChanged(nameof(Segments))]
        [OnPropertyChanged(nameof(PreviewOverlay))]
        private void InvokeAllBuild()
        {
            // Segment and overlay changes dirty everything, which sets Indices and forces a cache
            // rebuild.
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.All);
            GetModeler()?.Build(false);
        }       
    }
}
