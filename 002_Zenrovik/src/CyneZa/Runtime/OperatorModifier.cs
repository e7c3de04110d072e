/*
 * Base of the modifiers that turn an input EdMesh into an output EdMesh (mirror, arrays, FFD,
 * bend, push, shell, subdivide, decimate). CyneZaEditableMesh.CompileModifiers calls OperateSource
 * on each enabled modifier from the last to the first: the modifier reads the source mesh's
 * current operated mesh as its input, works out what changed since its last run from the input's
 * build version (InBuildVersion) and its own pending hint, lets AdditionalCheck widen that hint,
 * runs Operate when anything changed, and hands its output on as the new operated mesh with its
 * own build version (BuildVersion). CheckRenderableBuild compares the same two versions to decide
 * whether a build is needed at all.
 */
using System;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [Serializable]
    public abstract class OperatorModifier : UMXModifier
    {
        /// <summary>
        /// Scratch output mesh that most modifiers write their result into.
        /// </summary>
        protected EdMesh modifierMesh;

        [SerializeField] private EdBuildVersion inBuildVersion;
        [SerializeField] private EdBuildVersion buildVersion;

        /// <summary>
        /// The output of the last Operate, handed on again while nothing changed.
        /// </summary>
        private EdMesh lastOutputMesh;

        protected OperatorModifier()
        {
        }

        /// <summary>
        /// Build version of the input mesh at the last Operate.
        /// </summary>
        public ref EdBuildVersion InBuildVersion => ref inBuildVersion;

        /// <summary>
        /// Build version of the output mesh of the last Operate.
        /// </summary>
        public ref EdBuildVersion BuildVersion => ref buildVersion;

        public override EdBuildVersion ModifierBuildVersion => buildVersion;

        public abstract EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint);

        public abstract EdMesh Operate(EdMesh inputMesh, EdBuildHint hint);

        /// <summary>
        /// Lets a modifier widen the hint of what must be rebuilt (for example any change to a
        /// mirrored position rebuilds everything).
        /// </summary>
        protected virtual void AdditionalCheck(ref EdBuildHint hint)
        {
        }

        /// <summary>
        /// Drops what the last run kept, so that the next Operate starts from scratch.
        /// </summary>
        public virtual void ResetCache()
        {
            CreateModifierMesh();
            lastOutputMesh = null;
            inBuildVersion = default(EdBuildVersion);
        }

        public void OperateSource(ref EdBuildHint hint, SourceMesh sourceMesh)
        {
            if (!IsEnabled)
                return;

            CreateModifierMesh();
            EdMesh inputMesh = sourceMesh.GetOperatedEdMesh();
            EdBuildVersion inputVersion = inputMesh.BuildVersion;

            // What changed upstream since the last run, plus what this modifier marked itself.
            EdBuildHint operateHint = hint | buildHint;
            inBuildVersion.BuildCheck(inputVersion, ref operateHint);
            if (lastOutputMesh == null)
            {
                operateHint = EdBuildHint.All;
            }
            AdditionalCheck(ref operateHint);

            if (operateHint != EdBuildHint.Nothing)
            {
                bool topologyChanged = operateHint.CheckHint(EdBuildHint.Indices);
                lastOutputMesh = Operate(inputMesh, ref topologyChanged, ref operateHint);
                if (topologyChanged)
                {
                    operateHint |= EdBuildHint.All;
                }

                buildVersion.ModifierGUID = ID.ToString();
                buildVersion.RefreshVersion(operateHint);
            }

            inBuildVersion = inputVersion;
            buildHint = EdBuildHint.None;

            sourceMesh.SetOperatedMesh(lastOutputMesh);
            sourceMesh.SetOperatedBuildVersion(buildVersion);
            hint |= operateHint;
        }

        /// <summary>
        /// Marks the whole output stale, so that the next build runs Operate again.
        /// </summary>
        public void SetDirty()
        {
            SetDirty(false, EdBuildHint.All);
        }

        /// <summary>
        /// The modifiers' property setters name no property: the caller's name is used.
        /// </summary>
        protected new void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            base.SetField(ref field, value, propertyName);
        }

        private void CreateModifierMesh()
        {
            if (modifierMesh == null)
            {
                modifierMesh = ScriptableObject.CreateInstance<EdMesh>();
            }
        }
    }
}
