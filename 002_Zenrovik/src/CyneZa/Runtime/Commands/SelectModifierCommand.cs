/*
 * Changes which modifier is selected, with undo, and reports no modification type. Execution
 * records the previously selected modifier, so undo can select it again.
 */
using Zenrovik.UModeler.Models;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Zenrovik.CyneZa.Runtime.Commands
{
    public sealed class SelectModifierCommand : UMXModelerCommandBase
    {
        #region Properties
        public override UMXCommandModificationType ModificationType => UMXCommandModificationType.None;
        [field : SerializeField]
        public UMXModifier NewModifier { get; set; }

        [field : SerializeField]
        public UMXModifier OldModifier { get; private set; }

        #endregion

        #region Methods

        protected override void OnExecute(UMXCommandContext commandContext)
        {
            var modifiers = ModelerMesh.Modifiers;
            var oldModifier = modifiers.CurrentItem;
            var newModifier = NewModifier;

            // null clears the selection; a modifier that is not in the collection makes the setter
            // throw.
            modifiers.CurrentItem = newModifier;

            OldModifier = oldModifier;
        } 

        protected override void OnUndo(UMXCommandContext commandContext)
        {
            var modifiers = ModelerMesh.Modifiers;
            var oldModifier = OldModifier;

            modifiers.CurrentItem = oldModifier;
        }

        #endregion
    }
}
