/*
 * Mouse action that fires only when its chosen button is in the released state.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;

    public class MouseUpAction : MouseAction
    {
        public MouseButtons Button { get; set; }

        protected override Boolean CanInvoke(MouseEventArgs e)
        {
            // The button enum is cast to an index into the event's button states.
            if (!e.IsReleased((Int32) this.Button))
            {
                return false;
            }

            return true;
        }
    }
}
