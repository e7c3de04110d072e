/*
 * Mouse action with no condition of its own, so only its bound IAction decides.
 */
namespace Zenrovik.UModeler.UI.Input
{
    public class MouseLeaveAction : MouseAction
    {
        protected override bool CanInvoke(MouseEventArgs e)
        {
            return true;
        }
    }
}
