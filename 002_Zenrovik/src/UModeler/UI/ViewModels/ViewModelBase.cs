/*
 * Base for all view models. Property change notification goes through a PropertiesObject, whose
 * by-name change reports are raised again as PropertyChanged with this object as sender. The life
 * cycle is strict: construct, call Initialize exactly once, use, then Dispose. BeginInit and
 * EndInit work only inside Initialize, which raises a static flag around them, and Dispose does
 * nothing until initialization has finished.
 */
using Zenrovik.UModeler.Models;
using System;
using System.ComponentModel;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public abstract class ViewModelBase : INotifyPropertyChanged, IDisposable, ISupportInitialize
    {
        #region Nested Types.

        /// <summary>
        /// Saves the static flag on entry and restores it on Dispose, so an Initialize nested
        /// inside another leaves the outer one still marked as initializing.
        /// </summary>
        private class InitializingScope : IDisposable
        {
            private bool isInitializing;

            public InitializingScope()
            {
                this.isInitializing = ViewModelBase.isInitializing;
                ViewModelBase.isInitializing = true;
            }

            public void Dispose()
            {
                ViewModelBase.isInitializing = this.isInitializing;
            }
        }
        #endregion Nested Types.

        /// <summary>
        /// Shared by every view model; true only while an Initialize call is running.
        /// </summary>
        private static bool isInitializing;

        [NonSerialized]
        private readonly PropertiesObject obj;
        [NonSerialized]
        private bool isDisposed;
        [NonSerialized]
        private bool isInitialized;

        #region Constructors.

        protected ViewModelBase()
        {
            this.obj = new PropertiesObject(this);
            this.obj.PropertyChanged += this.InvokePropertyChangedEvent;
        }
        #endregion Constructors.

        #region Public Methods.
        /// <summary>
        /// Finds a view type by name. While the type name ends in ViewModel, every "ViewModel" in
        /// the assembly-qualified name is replaced by "View" and looked up;
        /// Zenrovik.UModeler.UI.ViewModels.LayersViewModel becomes
        /// Zenrovik.UModeler.UI.Views.LayersView in the same assembly. If no such type exists, the
        /// base type is tried, and null is returned once a type name no longer ends in ViewModel.
        /// </summary>
        public static System.Type GetViewType(System.Type viewModelType)
        {
            for (System.Type type = viewModelType; type.Name.EndsWith("ViewModel") == true; type = type.BaseType)
            {
                System.Type result = System.Type.GetType(type.AssemblyQualifiedName.Replace("ViewModel", "View"));
                if (result != null)
                {
                    return result;
                }
            }

            return null;
        }
        #endregion Public Methods

        #region Public Events.

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler Disposed;
        #endregion Public Events.

        #region Void ISupportInitialize

        [EditorBrowsable(EditorBrowsableState.Never)]
        public T Initialize<T>() where T : ViewModelBase
        {
            this.Initialize();
            return (T)this;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Initialize()
        {
            // A second call throws; a disposed instance returns without initializing.
            if (this.isInitialized == true)
            {
                throw new InvalidOperationException($"'{this}' has already been initialized.");
            }

            if (this.isDisposed == true) { return; }

            // Always true, since this class implements ISupportInitialize; the explicit
            // implementations below do the work.
            if (this is ISupportInitialize initializeObject)
            {
                using (new InitializingScope())
                {
                    initializeObject.BeginInit();
                    initializeObject.EndInit();
                }
            }
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public void Dispose()
        {
            if (this.isDisposed == true) { return; }
            if (this.isInitialized == false)
            {
                // Do not dispose if you want to reinitialize.
                return;
            }

            // OnDispose runs while the object is not yet marked disposed, and Disposed is raised
            // only after the flag is set.
            this.OnDispose();
            this.isDisposed = true;
            this.OnDisposed(EventArgs.Empty);
        }
        #endregion Void ISupportInitialize

        [EditorBrowsable(EditorBrowsableState.Never)]
        internal bool IsInitialized
        {
            get { return this.isInitialized; }
        }

        /// <summary>
        /// Overrides must call the base, which detaches and disposes the PropertiesObject.
        /// </summary>
        protected virtual void OnDispose()
        {
            this.obj.PropertyChanged -= this.InvokePropertyChangedEvent;
            this.obj.Dispose();
        }

        #region Protected Methods.

        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            this.PropertyChanged?.Invoke(this, e);
        }

        protected virtual void OnDisposed(EventArgs e)
        {
            this.Disposed?.Invoke(this, e);
        }

        protected void InvokePropertyChangedEvent(string propertyName)
        {
            this.OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The setters delegate to the PropertiesObject, whose change reports come back through
        /// InvokePropertyChangedEvent.
        /// </summary>
        protected void SetStringField(ref string field, string value, string propertyName)
        {
            this.obj.SetStringField(ref field, value, propertyName);
        }

        protected void SetField<T>(ref T field, T value, string propertyName)
        {
            this.obj.SetField(ref field, value, propertyName);
        }

        protected void SetField<T>(ref T field, T value, string propertyName, bool force)
        {
            this.obj.SetField(ref field, value, propertyName, force);
        }
        #endregion Protected Methods.

        #region Protected Properties.

        protected bool IsDisposed
        {
            get { return this.isDisposed; }
        }

        protected bool IsPropertyEnabled
        {
            get
            {
                return this.obj.IsEnabled;
            }
            set
            {
                this.obj.IsEnabled = value;
            }
        }
        #endregion Protected Properties.

        #region Explicit ISupportInitialize Implementations.

        /// <summary>
        /// Throws unless called from inside Initialize, so outside code cannot run these init steps
        /// itself.
        /// </summary>
        void ISupportInitialize.BeginInit()
        {
            if (isInitializing == false)
            {
                throw new InvalidOperationException($"To initialize an object, execute '{nameof(this.Initialize)}'.");
            }
        }

        void ISupportInitialize.EndInit()
        {
            if (isInitializing == false)
            {
                throw new InvalidOperationException($"To initialize an object, execute '{nameof(this.Initialize)}'.");
            }

            // 1st. Initialize EID.
            this.obj.Initialize();
            // 2nd. Now, all bindings can be set.
            this.isInitialized = true;
        }
        #endregion Explicit Interface Implementations.
    }
}
