/*
 * Event data for an opened panel: the parent application, which the constructor guarantees is not
 * null, and whether the open restored a panel after a script reload. Service lookups are forwarded
 * to that application, so handlers can use the args as an IServiceProvider.
 */
using System;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public class WindowViewModelBaseOpenedEventArgs : EventArgs, IServiceProvider
    {
        public WindowViewModelBaseOpenedEventArgs(Application application, bool isReloading)
        {
            this.Application = application ?? throw new ArgumentNullException(nameof(application));
            this.IsReloading = isReloading;
        }

        public object GetService(Type serviceType)
        {
            return this.Application.GetService(serviceType);
        }

        public Application Application
        {
            get;
        }

        public bool IsReloading
        {
            get;
        }
    }
}
