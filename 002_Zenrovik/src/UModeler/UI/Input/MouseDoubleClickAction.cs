/*
 * Mouse action that checks only that its button is pressed. ClickCount is not read here, so the
 * caller decides when an event counts as a double click.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public class MouseDoubleClickAction : MouseAction
    {
        public MouseButtons Button { get; set; }

        protected override Boolean CanInvoke(MouseEventArgs e)
        {
            if (!e.IsPressed((Int32) this.Button))
            {
                return false;
            }

            return true;
        }
    }
}
