/*
 * Mouse action that fires only when its chosen button is in the pressed state. The button enum is
 * used as an index into the event's button states.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public class MouseDownAction : MouseAction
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
