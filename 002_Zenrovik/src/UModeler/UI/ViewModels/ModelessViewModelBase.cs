/*
 * Base for floating panel view models. Show builds a Window with the view chosen by ViewSelector
 * as content and this model as DataContext, copies the view's sizing onto it and hooks its
 * activation events; Close asks that window to close. The open and close notifications return
 * through the static window handlers in WindowViewModelBase into OnOpened and OnClosed, which
 * record the application, drop the window and raise the ModelessUtility events. Two static
 * registries hold live instances, one keyed by type for single-instance panels and a list for the
 * rest, and the serialization callbacks leave and rejoin them. ReleaseInstances records which
 * panels were open before a script reload and InitializeInstances reopens them afterwards, so the
 * two must run in that order.
 */
using System;
using System.Collections.Specialized;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Views;
using UnityEngine;

namespace Zenrovik.UModeler.UI.ViewModels
{
    [Serializable]
    public abstract class ModelessViewModelBase : WindowViewModelBase, ISerializationCallbackReceiver
    {
        /// <summary>
        /// Single-instance panels keyed by their Type. An OrderedDictionary lets
        /// InitializeInstances and ReleaseInstances walk it by integer position while
        /// ModelessUtility looks entries up by type; ModelessUtility.GetInstance and
        /// OnAfterDeserialize add to it and OnBeforeSerialize removes from it.
        /// </summary>
        internal static readonly OrderedDictionary singleInstanceByType = new OrderedDictionary();
        /// <summary>
        /// Panels whose type is not single-instance, appended here after deserialization so
        /// InitializeInstances and ReleaseInstances can reach them; OnBeforeSerialize removes them
        /// again.
        /// </summary>
        internal static readonly System.Collections.Generic.List<ModelessViewModelBase> instanceList = new System.Collections.Generic.List<ModelessViewModelBase>();

        /// <summary>
        /// Set in OnOpened from the event args and cleared in OnClosed, so it is non-null only
        /// while the panel is open.
        /// </summary>
        [NonSerialized]
        private Application application;

        /// <summary>
        /// The window showing this panel, non-null from Show until OnClosed; Close and Focus test
        /// it before acting.
        /// </summary>
        [NonSerialized]
        private Window window;

        /// <summary>
        /// Mirrors the window's activation state and changes only through the window's Activated
        /// and Deactivated handlers.
        /// </summary>
        private bool isActive;
        /// <summary>
        ///     === Must be initialized when reloading scripts. ===
        /// 
        /// When reloading scripts, it may have been in a shown state.
        /// It will be recorded at ReleaseInstances and used at InitializeInstances.
        /// </summary>
        [SerializeField]
        private bool isReloading;
        /// <summary>
        /// Not serialized; each constructor fills it, either from the runtime type name or from the
        /// caller.
        /// </summary>
        [NonSerialized]
        private string name = string.Empty;
        /// <summary>
        /// The window title is bound to DisplayName in Show, with this model as the DataContext.
        /// </summary>
        [SerializeField]
        private string displayName = string.Empty;
        private string iconPath = string.Empty;

        # region Constructors.

        /// <summary>
        /// Takes the name from the runtime type through GetName, so a derived class named
        /// LayersViewModel gets the name Layers.
        /// </summary>
        protected ModelessViewModelBase()
        {
            this.name = GetName(this);
        }

        /// <summary>
        /// Lets a derived class choose its name; null throws, while an empty string is accepted.
        /// </summary>
        protected ModelessViewModelBase(string name)
        {
            this.name = name ?? throw new ArgumentNullException(nameof(name));
        }
        # endregion Constructors.

        #region Public Events.

        /// <summary>
        /// Occurs when this pane is activated.
        /// </summary>
        public event EventHandler Activated;
        /// <summary>
        /// Occurs when this pane is deavtivated.
        /// </summary>
        public event EventHandler Deactivated;
        #endregion Public Events.

        #region Public Methods.

        /// <summary>
        /// Show this pane.
        /// </summary>
        public void Show()
        {
            this.Show(UI.Application.Current);
        }

        /// <summary>
        /// Shows this instance in a new window.
        /// If this instance is already shown, a warning is logged and the existing window is activated.
        /// </summary>
        /// <param name="application">The new parent <see cref="Application"/>.</param>
        /// <exception cref="System.ArgumentNullException"/>
        public void Show(Application application)
        {
            ViewSelector viewSelector;
            // A disposed instance returns silently, before the application argument is even
            // checked.
            if (this.IsDisposed == true) { return; }

            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }

            if (this.window != null)
            {
                Debug.LogWarning($"'{this}' is already in the shown state.");
                this.window.Activate();
                return;
            }

            // The model is set as DataContext because that is how the static Window handlers in
            // WindowViewModelBase find it again. IsReloading is copied onto the window before it
            // opens so the opened handler can pass it on to OnOpened.
            viewSelector = new ViewSelector();
            this.window =
                new Window()
                {
                    Content = viewSelector.GetView(this),
                    DataContext = this,
                    IsReloading = this.isReloading,
                    [Window.TitleProperty] =
                        new Binding($"{nameof(DisplayName)}"),
                };

            // Must run after Content is set, because it reads the sizing values from that content.
            this.UpdateWindowProperties();

            // Subscribes Framework Events.
            this.window.ContentChanged += this.Window_ContentChanged;
            this.window.Activated += this.Window_Activated;
            this.window.Deactivated += this.Window_Deactivated;

            // Opening raises Window.OpenedEvent, which reaches OnOpened through
            // WindowViewModelBase and sets IsVisible to true.
            this.window.Show(application);

            // Cleared only after the window is open, because the opened handler reads
            // window.IsReloading during Show; any later open is then an ordinary one.
            this.isReloading = false;
            this.window.IsReloading = false;
        }

        /// <summary>
        /// If this instance is not visible, <c>InvalidOperationException</c> is thrown.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"/>
        public override void Close()
        {
            if (this.IsDisposed == true) { return; }
            if (this.window == null)
            {
                throw new InvalidOperationException(
                    $"'{this}' is not already in the shown state, so the Method '{nameof(this.Close)}' cannot be executed.");
            }

            // Hands the flag recorded by ReleaseInstances to the window so the closed handler can
            // report it in the closed event args; on an ordinary close it is false.
            this.window.IsReloading = this.isReloading;
            // Closing raises Window.ClosedEvent, which ends in OnClosed nulling the window field;
            // a model whose type is not single-instance is also disposed there.
            this.window.Close();
        }

        public override void Repaint()
        {
            // Does nothing while the panel is not shown.
            this.window?.Repaint();
        }

        /// <summary>
        /// If this instance is not visible, <c>InvalidOperationException</c> is thrown.
        /// </summary>
        /// <exception cref="System.InvalidOperationException"/>
        public void Focus()
        {
            if (this.IsDisposed == true) { return; }
            if (this.window == null)
            {
                throw new InvalidOperationException(
                    $"'{this}' is not already in the shown state, so the Method '{nameof(this.Focus)}' cannot be executed.");
            }

            // ModelessUtility.ShowInstance calls Focus instead of Show when the panel is already
            // visible.
            this.window.Activate();
        }
        #endregion Public Methods.

        #region Public Properties.

        /// <summary>
        /// Set before Activated or Deactivated is raised, so handlers read the new value.
        /// </summary>
        public bool IsActive
        {
            get { return this.isActive; }
            private set
            {
                this.SetField(ref this.isActive, value, nameof(this.IsActive));
            }
        }

        public string IconPath
        {
            get { return this.iconPath;}
            set
            {
                this.SetStringField(ref this.iconPath, value, nameof(this.IconPath));
            }
        }

        /// <summary>
        /// Gets or sets the GUI display name.
        /// </summary>
        public string DisplayName
        {
            get { return this.displayName; }
            set
            {
                this.SetStringField(ref this.displayName, value, nameof(this.DisplayName));
            }
        }

        /// <summary>
        /// Fixed at construction; there is no setter.
        /// </summary>
        public string Name
        {
            get { return this.name; }
        }
        #endregion Public Properties.

        #region Internal Methods.
        /// <summary>
        /// Runs after a reload, first over the single-instance panels in insertion order, then over
        /// the rest. Only instances not yet initialized are touched, so a second call does not
        /// initialize anything again. A panel is reopened only when the caller reports a reload and
        /// the panel's own serialized isReloading flag, set by ReleaseInstances, is true.
        /// </summary>
        internal static void InitializeInstances(Application application, bool isReloading)
        {
            int count;

            count = singleInstanceByType.Count;
            for (int i = 0; i < count; i++)
            {
                ModelessViewModelBase value;

                // The OrderedDictionary integer indexer returns entries by position.
                value = singleInstanceByType[i] as ModelessViewModelBase;
                if (value.IsInitialized == false)
                {
                    value.Initialize();

                    if (isReloading == true && value.isReloading == true)
                    {
                        value.Show(application);
                    }
                }
            }

            count = instanceList.Count;
            for (int i = 0; i < count; i++)
            {
                ModelessViewModelBase value;

                value = instanceList[i];
                if (value.IsInitialized == false)
                {
                    value.Initialize();

                    if (isReloading == true && value.isReloading == true)
                    {
                        value.Show(application);
                    }
                }
            }
        }

        /// <summary>
        /// Runs before a reload, walking both registries in reverse. A visible panel first stores
        /// the reload flag, which is serialized and later read by InitializeInstances, then closes,
        /// and Close forwards the flag to the closed event args. Single-instance panels are then
        /// disposed whether they were visible or not; the others are only closed here, and the
        /// closed handler in WindowViewModelBase disposes them.
        /// </summary>
        internal static void ReleaseInstances(Application application, bool isReloading)
        {
            for (int i = singleInstanceByType.Count - 1; i >= 0; i--)
            {
                if (singleInstanceByType[i] is ModelessViewModelBase value)
                {
                    if (value.IsVisible == true)
                    {
                        value.isReloading = isReloading;
                        value.Close();
                    }

                    // Dispose has no effect on an instance that was never initialized.
                    value.Dispose();
                }
            }

            for (int i = instanceList.Count - 1; i >= 0; i--)
            {
                ModelessViewModelBase value = instanceList[i];

                if (value != null && value.IsVisible == true)
                {
                    value.isReloading = isReloading;
                    value.Close();
                }
            }
        }

        /// <summary>
        /// While true, ModelessUtility.GetInstance logs an error for a type missing from the
        /// registry, then creates it anyway.
        /// </summary>
        internal static bool IsSerialization { get; set; } = false;
        #endregion Internal Methods.

        #region Base Class Overrides.

        protected override void OnDispose()
        {
            base.OnDispose();
        }

        /// <summary>
        /// Invokes the <see cref="ModelessUtility.Opened"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnOpened(WindowViewModelBaseOpenedEventArgs e)
        {
            base.OnOpened(e);

            // Kept until OnClosed clears it; the global ModelessUtility.Opened event is raised
            // after the base Opened event.
            this.application = e.Application;
            ModelessUtility.InvokeOpenedEvent(this);
        }

        /// <summary>
        /// Invokes the <see cref="ModelessUtility.Closed"/> event.
        /// </summary>
        /// <param name="e"></param>
        protected override void OnClosed(WindowViewModelBaseClosedEventArgs e)
        {
            // Detaches the handlers attached in Show before dropping the window, then raises the
            // base Closed event and the global ModelessUtility.Closed; from here on Close and
            // Focus throw until the next Show.
            this.window.ContentChanged -= this.Window_ContentChanged;
            this.window.Activated -= this.Window_Activated;
            this.window.Deactivated -= this.Window_Deactivated;
            this.window = null;
            this.application = null;
            base.OnClosed(e);
            ModelessUtility.InvokeClosedEvent(this);
        }
        #endregion Base Class Overrides.

        protected virtual void OnActivated(EventArgs e)
        {
            this.Activated?.Invoke(this, e);
        }

        protected virtual void OnDeactivated(EventArgs e)
        {
            this.Deactivated?.Invoke(this, e);
        }

        protected virtual void OnBeforeSerialize() { }

        protected virtual void OnAfterDeserialize() { }

        #region Protected Methods.
        protected void Arrange()
        {
            Debug.LogError("Not implemented.");
        }
        #endregion Protected Methods.

        #region Private Methods.

        /// <summary>
        /// Strips one trailing "ViewModel" from the runtime type name: LayersViewModel gives
        /// Layers, and a name without that suffix is returned unchanged.
        /// </summary>
        private static string GetName(ModelessViewModelBase modelessViewModelBase)
        {
            string name;

            name = modelessViewModelBase.GetType().Name;
            if (name.EndsWith("ViewModel") == true)
            {
                name = name.Substring(0, name.Length - "ViewModel".Length);
            }

            return name;
        }

        private void Window_ContentChanged(object sender, UIElementEventArgs args)
        {
            this.UpdateWindowProperties();
        }

        /// <summary>
        /// Window activation is turned into the IsActive flag plus the overridable OnActivated
        /// hook; deactivation mirrors it.
        /// </summary>
        private void Window_Activated(object sender, UIElementEventArgs args)
        {
            this.OnActivatedInternal();
        }

        private void Window_Deactivated(object sender, UIElementEventArgs args)
        {
            this.OnDeactivatedInternal();
        }

        private void OnActivatedInternal()
        {
            this.IsActive = true;
            this.OnActivated(EventArgs.Empty);
        }

        private void OnDeactivatedInternal()
        {
            this.IsActive = false;
            this.OnDeactivated(EventArgs.Empty);
        }

        /// <summary>
        /// Copies the size and placement values of a ModelessViewBase content onto the window. For
        /// any other content it writes DBNull.Value to the same properties rather than leaving the
        /// previous view's values in place.
        /// </summary>
        private void UpdateWindowProperties()
        {
            ModelessViewBase viewBase;

            viewBase = this.window.Content as ModelessViewBase;
            if (viewBase != null)
            {
                this.window.SetCoreValue(Window.SizeToContentProperty, viewBase.SizeToContent);
                this.window.SetCoreValue(Window.StartupLocationProperty, viewBase.StartupLocation);
                // --->
                this.window.SetCoreValue(Window.ResizeModeProperty, viewBase.ResizeMode);
                this.window.SetCoreValue(Window.WidthProperty, viewBase.Width);
                this.window.SetCoreValue(Window.HeightProperty, viewBase.Height);
                this.window.SetCoreValue(Window.MinWidthProperty, viewBase.MinWidth);
                this.window.SetCoreValue(Window.MinHeightProperty, viewBase.MinHeight);
                this.window.SetCoreValue(Window.MaxWidthProperty, viewBase.MaxWidth);
                this.window.SetCoreValue(Window.MaxHeightProperty, viewBase.MaxHeight);
                // <---
            }
            else
            {
                this.window.SetCoreValue(Window.SizeToContentProperty, DBNull.Value);
                this.window.SetCoreValue(Window.StartupLocationProperty, DBNull.Value);
                // --->
                this.window.SetCoreValue(Window.ResizeModeProperty, DBNull.Value);
                this.window.SetCoreValue(Window.WidthProperty, DBNull.Value);
                this.window.SetCoreValue(Window.HeightProperty, DBNull.Value);
                this.window.SetCoreValue(Window.MinWidthProperty, DBNull.Value);
                this.window.SetCoreValue(Window.MinHeightProperty, DBNull.Value);
                this.window.SetCoreValue(Window.MaxWidthProperty, DBNull.Value);
                this.window.SetCoreValue(Window.MaxHeightProperty, DBNull.Value);
                // <---
            }
        }
        #endregion Private Methods.

        #region Explicit Interface Impelementations. (ISerializationCallbackReceiver)

        /// <summary>
        /// Before serialization the instance leaves its registry: for a single-instance type the
        /// type's entry is removed whichever instance it holds, and any other instance is removed
        /// from instanceList. Failures are only logged as warnings, so the derived
        /// OnBeforeSerialize hook always runs.
        /// </summary>
        void ISerializationCallbackReceiver.OnBeforeSerialize()
        {
            UMLogger.Debug($"OnBeforeSerialize: '{this}'", "ModelessViewModelBase");
            try
            {
                Type type;

                type = this.GetType();
                if (SingleInstanceAttribute.IsSingleInstance(type) == true)
                {
                    if (singleInstanceByType.Contains(type) == true)
                    {
                        ModelessViewModelBase value;

                        value = singleInstanceByType[type] as ModelessViewModelBase;
                        singleInstanceByType.Remove(type);
                    }
                }
                else
                {
                    instanceList.Remove(this);
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning(exception);
            }

            this.OnBeforeSerialize();
        }

        /// <summary>
        /// After deserialization the instance rejoins its registry. For a single-instance type the
        /// first instance to arrive keeps the entry and later ones stay unregistered; any other
        /// instance is appended to instanceList. Errors are again only logged, so the derived hook
        /// always runs.
        /// </summary>
        void ISerializationCallbackReceiver.OnAfterDeserialize()
        {
            UMLogger.Debug($"OnAfterDeserialize: '{this}'", "ModelessViewModelBase");
            try
            {
                Type type;

                type = this.GetType();
                if (SingleInstanceAttribute.IsSingleInstance(type) == true)
                {
                    if (singleInstanceByType.Contains(type) == false)
                    {
                        singleInstanceByType.Add(type, this);
                    }
                }
                else
                {
                    instanceList.Add(this);
                }
            }
            catch (Exception exception)
            {
                Debug.LogWarning(exception);
            }

            this.OnAfterDeserialize();
        }
        #endregion Explicit Interface Implementations. (ISerializationCallbackReceiver)
    }
}
