/*
 * Modifier that feeds the input mesh, modifierMesh, the build hint and pushSize to PushImpl.Push,
 * and returns the mesh it produces. Setting PushSize through the property raises the change
 * handler, which marks vertex data dirty and rebuilds the modeler. SetPushSize and SetModifierData
 * write the field directly and skip that step. AdditionalCheck always adds UVs to the build hint.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    [UMXModifier(DocumentUrl = "modeling/push-modifier")]
    [Priority(70)]
    [UMPropertyGroup]
    [System.Serializable]
    public class PushModifier : OperatorModifier
    {
#region Property
        /// <summary>
        /// Values are validated to the range -100 to 100; the default matches the field
        /// initializer.
        /// </summary>
        [UMProperty(DefaultValue = 0.001f), ValidationRange(-100.0f, 100.0f)]
        public float PushSize
        {
            get => pushSize;
            set => SetField(ref pushSize, value, nameof(PushSize));
        }

        /// <summary>
        /// Writes the field directly, so no property-change notification fires and no dirty marking
        /// or rebuild happens.
        /// </summary>
        public void SetPushSize(float pushSize)
        {
            this.pushSize = pushSize;
        }

        [OnPropertyChanged(nameof(PushSize))]
        private void OnPushSizeChanged()
        {
            // Marks the vertex buffer and element count, then the vertices, as needing a rebuild
            // before Build runs.
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.VertexBuffer | EdBuildHint.ElementCount);
            SetDirty(UMXCommandModificationType.EdMesh, EdBuildHint.Vertices);

            // With no modeler attached, the dirty flags are set but no rebuild is triggered.
            GetModeler()?.Build();
        }
#endregion

        [SerializeField] private float pushSize = 0.001f;

        protected override void AdditionalCheck(ref EdBuildHint hint)
        {
            hint = hint | EdBuildHint.UVs;
        }

        internal void SetModifierData(float pushSize)
        {
            this.pushSize = pushSize;
        }

        public override EdMesh Operate(EdMesh inputMesh, ref bool bTopologyChanged, ref EdBuildHint hint)
        {
            // Both overloads do the same push; this one leaves bTopologyChanged and hint
            // unchanged.
            return PushImpl.Push(inputMesh, modifierMesh, hint, pushSize);
        }

        public override EdMesh Operate(EdMesh inputMesh, EdBuildHint hint)
        {
            return PushImpl.Push(inputMesh, modifierMesh, hint, pushSize);
        }
    }
}
