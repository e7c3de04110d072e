/*
 * Adds a modifier of a chosen type to the modeler's modifier stack and selects it, with undo. The
 * type is stored as a name string so it survives serialization. The created instance is kept on
 * the command, so redo inserts the same object.
 */
using System;
using System.Runtime.Versioning;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    /// <summary>
    /// 모디파이어를 입력하는 명령.
    /// </summary>
    public sealed class InsertModifierCommand : UMXModelerCommandBase
    {
        /// <summary>
        /// Backing store for ModifierType, resolved through TypeUtility on every read.
        /// </summary>
        [SerializeField]
        private string modifierTypeName = string.Empty;

        /// <summary>
        /// 추가할 모디파이어 타입.
        /// </summary>
        [ValidationNotNull]
        public Type ModifierType
        {
            get
            {
                return TypeUtility.GetType(modifierTypeName);
            }
            set
            {
                modifierTypeName = TypeUtility.GetTypeName(value);
            }
        }

        /// <summary>
        /// 모디파이어를 추가할 인덱스. (기본값 : -1, 현재 모디파이어 위)
        /// </summary>
        [field: SerializeField]
        public int NewIndex { get; set; } = -1;

        [ValidationString(AllowEmpty = false)]
        [field: SerializeField]
        public string ModifierName { get; set; } = string.Empty;

        [field: SerializeField]
        public int OldIndex { get; private set; }


        [field: SerializeReference]
        public UMXModifier Modifier { get; private set; }

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modeler = ModelerMesh;
            var modifiers = modeler.Modifiers;

            var descriptor = UMXModifierDescriptor.GetDescriptor(ModifierType);

            int oldIndex = modifiers.CurrentIndex;
            // With NewIndex -1, the new modifier takes the current one's index, or 0 when nothing
            // is selected. Example: with current 2, it inserts at 2 and pushes the old current
            // item to 3.
            int insertIndex = NewIndex == -1 ? Math.Max(oldIndex, 0) : NewIndex;

            UMXModifier modifier;

            // The first run creates the instance from the type's descriptor; later runs reuse it.
            if (this.Modifier == null)
            {
                modifier = descriptor.CreateInstance(modeler);
            }
            else
            {
                modifier = this.Modifier;
            }

            modifier.Name = ModifierName;

            modifiers.Insert(insertIndex, modifier);
            modifiers.CurrentItem = modifier;

            OldIndex = oldIndex;
            this.Modifier = modifier;
        }

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modifiers = ModelerMesh.Modifiers;

            // Recomputes the same insertion index, so removing there puts the previously current
            // item back at OldIndex.
            int index = NewIndex == -1 ? Math.Max(OldIndex, 0) : NewIndex;
            int oldIndex = OldIndex;

            // Deselect first, because removing the current item is refused.
            modifiers.CurrentIndex = -1;
            modifiers.RemoveAt(index);
            modifiers.CurrentIndex = oldIndex;
        }
    }
}
