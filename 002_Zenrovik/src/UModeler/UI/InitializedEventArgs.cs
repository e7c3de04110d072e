/*
 * Event data that holds the service provider and reloading flag passed to its constructor; neither
 * is checked for null or changed afterward.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public sealed class InitializedEventArgs : EventArgs
    {
        #region Constructors

        public InitializedEventArgs(IServiceProvider serviceProvider, bool isReloading)
        {
            ServiceProvider = serviceProvider;
            IsReloading = isReloading;
        }

        #endregion

        #region Public Properties

        public IServiceProvider ServiceProvider { get; }

        public bool IsReloading { get; }

        #endregion
    }
}
