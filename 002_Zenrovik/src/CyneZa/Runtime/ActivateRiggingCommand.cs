/*
 * Toggles rigging on the modeler's source mesh as an undoable command. Execute records whether
 * rigging was enabled, then either enables it with the modeler transform and the two serialized
 * roots or disables it; undo goes back to the recorded state.
 */
using UnityEngine;
namespace Zenrovik.CyneZa.Runtime
{
    public class ActivateRiggingCommand : RiggingCommand
    {
        [field: SerializeField]
        public bool IsActivate { get; set; }

        [SerializeField]
        private bool backupActivate = false;

        [SerializeField]
        public Transform AnimationRoot;

        [SerializeField]
        public Transform SkinnedMeshRoot;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public ActivateRiggingCommand() { }

        public ActivateRiggingCommand(bool inIsActivate)
        {
            IsActivate = inIsActivate;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            // Captured before the change so undo can return to it; it is a serialized field, so
            // the recorded state is kept with the command.
            backupActivate = GetModeler().SourceMesh.EnableRiggingData;

            if (IsActivate)
                GetModeler().SourceMesh.EnableRigging(GetModeler().transform, AnimationRoot, SkinnedMeshRoot);
            else
                GetModeler().SourceMesh.DisableRigging();
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            base.OnUndo(commandContext);
            // Only a bool is recorded, so re-enabling on undo passes null for both roots instead
            // of AnimationRoot and SkinnedMeshRoot.
            if (backupActivate)
                GetModeler().SourceMesh.EnableRigging(GetModeler().transform, null, null);
            else
                GetModeler().SourceMesh.DisableRigging();
        }
    }
}
