/*
 * Common base for view models shown in a Window. The static constructor subscribes once to the
 * opened and closed events of every Window. Each handler finds the view model through the window's
 * DataContext, updates IsVisible and raises the overridable OnOpened or OnClosed with the window's
 * IsReloading flag. After closing, view models whose type is not single-instance are disposed, so
 * only single-instance ones can be shown again.
 */
using System;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.ViewModels
{
    /// <summary>
    /// Define the behavior of the <see cref="Window"/> object associated with <see cref="ModelessViewModelBase"/>.
    /// </summary>
    public abstract class WindowViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Changed only by the window handlers, so it becomes true only once the window has
        /// actually opened.
        /// </summary>
        private bool isVisible;

        static WindowViewModelBase()
        {
            UIElementEvent.SubscribeEvent(Window.OpenedEvent, Window_Opened, true);
            UIElementEvent.SubscribeEvent(Window.ClosedEvent, Window_Closed, true);
        }

        /// <summary>
        /// The internal constructor means only types in this assembly can derive directly.
        /// </summary>
        internal WindowViewModelBase() { }

        #region Public Events.

        public event EventHandler<WindowViewModelBaseOpenedEventArgs> Opened;
        public event EventHandler<WindowViewModelBaseClosedEventArgs> Closed;
        #endregion Public Events.

        #region Public Properties.

        public bool IsVisible
        {
            get { return this.isVisible; }
            private set
            {
                this.SetField(ref this.isVisible, value, nameof(this.IsVisible));
            }
        }
        #endregion Public Properties.

        #region Public Methods

        public abstract void Close();

        public abstract void Repaint();
        #endregion Public Methods

        #region Protected Methods

        protected virtual void OnOpened(WindowViewModelBaseOpenedEventArgs e)
        {
            this.Opened?.Invoke(this, e);
        }

        protected virtual void OnClosed(WindowViewModelBaseClosedEventArgs e)
        {
            this.Closed?.Invoke(this, e);
        }
        #endregion Protected Methods

        #region Private Methods.

        private static void Window_Opened(object sender, UIElementEventArgs args)
        {
            Window window;

            window = sender as Window;
            if (window != null)
            {
                // A window whose DataContext is not a WindowViewModelBase gets no view model call,
                // but it still receives the DataContextChanged subscription.
                if (window.DataContext is WindowViewModelBase windowViewModelBase)
                {
                    WindowOpenedEventArgs evnetArgs;
                    bool isReloading;

                    evnetArgs = args as WindowOpenedEventArgs;
                    isReloading = window.IsReloading;
                    windowViewModelBase.OnOpenedInternal(evnetArgs.Application, isReloading);
                }

                window.DataContextChanged += Window_DataContextChanged;
            }
        }

        private static void Window_Closed(object sender, UIElementEventArgs args)
        {
            Window window;

            window = sender as Window;
            if (window != null)
            {
                // Removes the subscription added when the window opened.
                window.DataContextChanged -= Window_DataContextChanged;

                if (window.DataContext is WindowViewModelBase windowViewModelBase)
                {
                    bool isReloading;

                    isReloading = window.IsReloading;
                    windowViewModelBase.OnClosedInternal(isReloading);
                    // Models whose type is not single-instance are disposed on close;
                    // single-instance ones stay in ModelessViewModelBase's registry for the next
                    // ShowInstance.
                    if (SingleInstanceAttribute.IsSingleInstance(windowViewModelBase.GetType()) == false)
                    {
                        windowViewModelBase.Dispose();
                    }
                }
            }
        }

        private static void Window_DataContextChanged(object sender, EventArgs e)
        {
            Debug.LogError("Not Implemented.");
        }

        /// <summary>
        /// IsVisible is set before OnOpened runs, so overrides and Opened handlers already see the
        /// panel as visible; on close it is likewise false before OnClosed.
        /// </summary>
        private void OnOpenedInternal(Application application, bool isReloading)
        {
            this.IsVisible = true;
            this.OnOpened(new WindowViewModelBaseOpenedEventArgs(application, isReloading));
        }

        private void OnClosedInternal(bool isReloading)
        {
            this.IsVisible = false;
            this.OnClosed(new WindowViewModelBaseClosedEventArgs(isReloading));
        }
        #endregion Private Methods
    }
}
