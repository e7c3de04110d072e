/*
 * Base for application services, wiring each one to the application's lifecycle. Create stores the
 * application, subscribes to its Initialized and Released events and returns OnCreate's result,
 * and those events then call OnInitialize and OnRelease. Dispose does nothing until a Released
 * event has been handled. After that it runs OnDispose once, unsubscribes and drops the
 * application.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    using Loggings;

    public abstract class ApplicationServiceBase : IApplicationService, IDisposable
    {
        private Application application;
        /// <summary>
        /// Set only by the Released handler, so a disposal attempted before the application
        /// releases is ignored.
        /// </summary>
        private bool canDispose;
        private bool isDisposed;

        object IApplicationService.Create(Application application)
        {
            this.application = application;
            this.application.Initialized += this.Application_Initialized;
            this.application.Released += this.Application_Released;
            return this.OnCreate(application);
        }

        void IDisposable.Dispose()
        {
            if (!this.canDispose)
            {
                return;
            }

            if (this.isDisposed)
            {
                return;
            }
            this.OnDispose();
            this.application.Initialized -= this.Application_Initialized;
            this.application.Released -= this.Application_Released;
            this.isDisposed = true;
            this.canDispose = false;
            // From here on, the Application property returns null.
            this.application = null;
        }

        protected abstract void OnInitialize(bool isReloading, bool isPlaying);

        protected abstract void OnRelease(bool isReloading);

        /// <summary>
        /// The default returns the service itself as the created object; override it to return
        /// something else.
        /// </summary>
        protected virtual object OnCreate(Application application)
        {
            return this;
        }

        protected virtual void OnDispose()
        {
        }

        protected Application Application
        {
            get { return this.application; }
        }

        private void Application_Initialized(object sender, ApplicationInitializedEventArgs e)
        {
            this.OnInitialize(e.IsReloading, e.IsPlaying);
            UMLogger.Debug($"Service Initialize: {this}", "Application");
        }

        private void Application_Released(object sender, ApplicationReleasedEventArgs e)
        {
            this.OnRelease(e.IsReloading);
            this.canDispose = true;
            UMLogger.Debug($"Service Release: {this}", "Application");
        }
    }
}
