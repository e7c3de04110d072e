/*
 * Removes one modifier from the stack with undo. It records the modifier's position and the
 * selected index so both can be restored. When the stack becomes empty, execution also refreshes
 * the mesh version and rebuilds the modeler.
 */
using System;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    public sealed class RemoveModifierCommand : UMXModifierCommandBase
    {
        [ValidationNotNull]
        [field: SerializeReference]
        public UMXModifier Modifier { get; set; }

        [field: SerializeField]
        public int OldCurrentIndex { get; private set; } = -1;

        [field: SerializeField]
        public int OldIndex { get; private set; } = -1;

        public override EdBuildHint BuildHint => EdBuildHint.All;
        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modifiers = Modifiers;
            var modifier = Modifier;

            int oldCurrentIndex = modifiers.CurrentIndex;
            int oldIndex = modifier.Index;

            // Deselect first, because the collection refuses to remove the current item.
            modifiers.CurrentIndex = -1;
            modifiers.Remove(modifier);

            // Keeps the selection in range: current 3, with the count dropping to 3, gives 2, and
            // an empty stack gives -1.
            modifiers.CurrentIndex = Math.Min(oldCurrentIndex, modifiers.Count - 1);

            if (modifiers.Count == 0)
            {
                // Base 메쉬만 남았으므로 다시 빌드한다.
                GetEdMesh().BuildVersion.RefreshVersion(EdBuildHint.All);
                GetModeler().Build(true);
            }

            OldCurrentIndex = oldCurrentIndex;
            OldIndex = oldIndex;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modifiers = Modifiers;
            var modifier = Modifier;

            int oldIndex = OldIndex;
            int oldCurrentIndex = OldCurrentIndex;

            modifiers.CurrentIndex = -1;
            // Reinserting at the recorded index puts the modifier back where it was before the old
            // selection index is restored.
            modifiers.Insert(oldIndex, modifier);

            // 현재 선택 중이였던 Modifier를 다시 선택.
            modifiers.CurrentIndex = oldCurrentIndex;
        }
    }
}
