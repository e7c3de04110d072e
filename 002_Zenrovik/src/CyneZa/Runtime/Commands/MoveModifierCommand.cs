/*
 * Moves one modifier to a new position in the stack with undo, keeping whichever modifier was
 * selected still selected afterward.
 */
using System;
using System.Runtime.Versioning;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    /// <summary>
    /// 모디파이어를 이동시키는 명령.
    /// </summary>
    public sealed class MoveModifierCommand : UMXModifierCommandBase
    {
        [ValidationNotNull]
        [field: SerializeReference]
        public UMXModifier Modifier { get; set; }

        /// <summary>
        /// 모디파이어를 이동시킬 위치.
        /// </summary>
        [ValidationIndex(nameof(Modifiers))]
        [field: SerializeField]
        public int NewIndex { get; set; }

        [field: SerializeField]
        public int OldIndex { get; private set; } = -1;

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modifiers = Modifiers;
            int currentIndex = Modifier.Index;
            int newIndex = NewIndex;

            var oldCurrentItem = modifiers.CurrentItem;

            // The selection is cleared and then restored by item. It therefore follows the
            // selected modifier to wherever the move leaves it, instead of staying on an index.
            modifiers.CurrentIndex = -1;
            modifiers.Move(currentIndex, newIndex);
            modifiers.CurrentItem = oldCurrentItem;

            // Position before the move; undo moves the modifier from NewIndex back here.
            this.OldIndex = currentIndex;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modifiers = Modifiers;
            var modifier = Modifier;
            int currentIndex = NewIndex;
            int oldIndex = OldIndex;

            var oldCurrentItem = modifiers.CurrentItem;
            modifiers.CurrentIndex = -1;
            // Reverses the move; the same clear-and-restore keeps the selection on its item.
            modifiers.Move(currentIndex, oldIndex);
            modifiers.CurrentItem = oldCurrentItem;
        }
    }
}
