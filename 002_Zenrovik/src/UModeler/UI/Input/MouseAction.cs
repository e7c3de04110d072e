/*
 * Base for mouse bindings: the subclass test on the event runs first, then the bound IAction's own
 * check.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public abstract class MouseAction : InputAction
    {
        protected abstract Boolean CanInvoke(MouseEventArgs e);

        /// <summary>
        /// Returns false if the subclass test fails, no action is bound, or the action refuses. It
        /// returns true only after the action has run.
        /// </summary>
        internal Boolean TryInvoke(MouseEventArgs e)
        {
            if (!this.CanInvoke(e))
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
