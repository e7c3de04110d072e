/*
 * Event data for a closed panel, telling whether the close was part of a script reload.
 */
using System;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public class WindowViewModelBaseClosedEventArgs : EventArgs
    {
        public WindowViewModelBaseClosedEventArgs(bool isReloading)
        {
            this.IsReloading = isReloading;
        }

        public bool IsReloading
        {
            get;
        }
    }
}
