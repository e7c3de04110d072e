/*
 * Key binding that fires its action only when both the key code and the modifiers match exactly.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using UnityEngine;

    public abstract class KeyAction : InputAction
    {
        public KeyCode KeyCode { get; set; }
        public EventModifiers Modifier { get; set; }

        internal bool TryInvoke(KeyEventArgs e)
        {
            if (e.KeyCode != this.KeyCode)
            {
                return false;
            }

            // Exact equality, not a flag test, so a Ctrl+S binding does not fire for Ctrl+Shift+S.
            if (e.Modifier != this.Modifier)
            {
                return false;
            }

            if (this.Action == null)
            {
                return false;
            }

            if (!this.Action.CanInvoke(e))
            {
                return false;
            }

            this.Action.Invoke(e);
            return true;
        }
    }
}
