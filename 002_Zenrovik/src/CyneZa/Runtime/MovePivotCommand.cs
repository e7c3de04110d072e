/*
 * Undoable command that moves the modeler's pivot to NewPosition through EdMeshUtility.MovePivot.
 * It records the transform position seen just before the move as OldPosition, so undo can move the
 * pivot back.
 */
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    public class MovePivotCommand : UMXModelerCommandBase
    {
        public override EdBuildHint BuildHint => EdBuildHint.All;

        [field: SerializeField] public Vector3 OldPosition { get; private set; }
        [field: SerializeField] public Vector3 NewPosition { get; set; }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var oldPosition = GetModeler().transform.position;

            EdMeshUtility.MovePivot(GetModeler(), NewPosition);

            OldPosition = oldPosition;
        }
        protected override void OnUndo(UMXCommandContext commandContext)
        {
            EdMeshUtility.MovePivot(GetModeler(), OldPosition);
        }
    }
}
