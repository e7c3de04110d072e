/*
 * Holds a bone transform, an index list and a bind index that defaults to -1, and reports
 * EdBuildHint.All as its build hint, but its execute and undo steps do nothing and the class is
 * marked obsolete.
 */
namespace Zenrovik.CyneZa.Runtime
{
    using UnityEngine;
    using System.Collections.Generic;

    [System.Obsolete]
    public class AddBindBoneCommand : RiggingCommand
    {
        [field: SerializeField]
        public Transform BoneTransform { get; set; }

        public List<int> indexModifier;
        public int bindBoneIndex = -1;

        public override EdBuildHint BuildHint => EdBuildHint.All;

        public AddBindBoneCommand()
        {
        }

        public AddBindBoneCommand(Transform inBoneTransform)
        {
            BoneTransform = inBoneTransform;
        }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
        }
    }
}
