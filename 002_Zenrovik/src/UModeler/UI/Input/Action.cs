/*
 * Action contract with a can-invoke check and its change event, plus a handled-or-continue result.
 */
using System;

namespace Zenrovik.UModeler.UI.Input
{
    public enum ActionResult
    {
        Handled,
        Continue,
    }

    public interface IAction
    {
        bool CanInvoke(object parameter);
        void Invoke(object parameter);

        event EventHandler CanInvokeChanged;
    }
}
