/*
 * Text input binding with no match rule; every character event goes to the bound action.
 */
namespace Zenrovik.UModeler.UI.Input
{
    public class TextInputAction : InputAction
    {
        /// <summary>
        /// Returns false when no action is bound or the action refuses the event; true after it
        /// runs.
        /// </summary>
        internal bool TryInvoke(TextInputEventArgs e)
        {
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
