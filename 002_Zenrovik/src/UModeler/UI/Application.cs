/*
 * Base class for a host application that keeps the process-wide current application and resolves
 * services through per-type overrides before its own service collection. It also tracks the
 * windows it shows and which one is active. Host subclasses do the platform work (popups, context
 * menus, windows, asset and transform access, snapping settings) through the abstract members, and
 * the internal methods ending in Internal wrap those calls with bookkeeping. Initialize and
 * Release must be paired, because a static list counts live applications so that shared modeless
 * view models are set up by the first and torn down by the last. Property changes flow from a
 * PropertiesObject helper into this class's PropertyChanged event.
 */
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.ViewModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using Transform = UnityEngine.Transform;
using ContextMenu = Zenrovik.UModeler.UI.Controls.ContextMenu;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Application type that manages app domain global configuration and behavior for specified app.
    /// </summary>
    public abstract class Application : IServiceProvider, IServiceMap, INotifyPropertyChanged
    {
        // Fields ==========
        private static Application current;

        // Services ----- 
        private readonly ApplicationServiceCollection services;

        // keep property change mechanism
        private readonly PropertiesObject obj;

        // Window ----- 
        private readonly WindowCollection windows;
        private Window activeWindow;

        /// <summary>
        /// Only written through the private IsActive setter, which Activate and Deactivate use.
        /// </summary>
        private bool isActive;

        // Event ---- 
        private EventHandler<ApplicationInitializedEventArgs> eventInitialized;
        private EventHandler<ApplicationReleasedEventArgs> eventReleased;

        // Constructors ==========
        protected Application()
        {
            // Styles are gathered before anything else. Resources is initialized before this body
            // runs, so the dictionary is filled before any window or service is created.
            Resources.CollectStyle(typeof(RenderStyles));
            Resources.CollectStyle(typeof(RenderStyles.Views));

            windows = new WindowCollection(this);

            obj = new PropertiesObject(this);
            // Forwards every change reported by obj to this instance's PropertyChanged, so
            // notifications carry this application as sender.
            obj.PropertyChanged += InvokePropertyChangedEvent;

            // Disposed at the end of Release, after the Released handlers have run.
            services = new ApplicationServiceCollection(this);

            // Subscribed in the constructor, so on each UpdateInternal the logger flush runs ahead
            // of any Update handler added later.
            Update += Application_Update;
        }


        /// <summary>
        /// Overrides registered through OverrideService win over the service collection: while a
        /// scope overriding a type is alive, GetService returns the override for that type and the
        /// collection is not consulted.
        /// </summary>
        public virtual object GetService(Type serviceType)
        {
            if (overridedServiceByType.ContainsKey(serviceType))
            {
                return overridedServiceByType[serviceType];
            }
            return services.GetService(serviceType);
        }

        public object FindResource(object key)
        {
            // Returns null for a missing key, which callers cannot tell apart from a key stored
            // with a null value.
            if (Resources.ContainsKey(key))
            {
                return Resources[key];
            }
            return null;
        }

        // Properties ==========

        /// <summary>
        /// Gets or sets the name of application.
        /// </summary>
        public abstract string DisplayName { get; }

        /// <summary>
        /// Gets the version string of current application.
        /// </summary>
        /// <remarks>
        /// "Version" follow semantic versioning (http://semver.org, http://semver.org/ko/) 
        /// In "assetNext.zenrovik.cyneza/package.json", value of "Version" key (e.g. 1.2.1-beta.1)
        /// </remarks>
        public abstract string Version { get; }

        /// <summary>
        /// Gets if current appllcation is editor or not.
        /// </summary>
        public abstract bool IsEditor { get; }

        public abstract string AssetPath { get; }


        public ResourceDictionary Resources { get; } = new ResourceDictionary();

        /// <summary>
        /// Returns the current application object.
        /// </summary>
        public static Application Current
        {
            // Falls back to DefaultCurrent when no application has been set, so this is null only
            // if neither was assigned.
            get { return current != null ? current : DefaultCurrent; }

            protected internal set
            {
                // CurrentChanged fires only on an actual change, and its sender is null because
                // the event is static.
                if (current != value)
                {
                    current = value;
                    CurrentChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Returns a collection of the windows created upon the application.
        /// </summary>
        public WindowCollection Windows => windows;

        /// <summary>
        /// Gets or sets the active window of application.
        /// </summary>
        public Window ActiveWindow
        {
            get { return activeWindow; }

            set { obj.SetField(ref activeWindow, value); }
        }

        /// <summary>
        /// Gets the version strings of current application.
        /// </summary>
        /// <remarks>
        /// "Version" follow semantic versioning (http://semver.org, http://semver.org/ko/) 
        /// In "$(ProjectDir)/Version.xml", value of "Version" key (e.g. 1.2.1-beta.1)
        /// </remarks>
        /// <param name="packageVersion">Semantic versioning (http://semver.org, http://semver.org/ko/) (ex: 1.2.1-beta.1)</param>
        /// <param name="major">Major version (ex: 1)</param>
        /// <param name="minor">Minor version (ex: 2)</param>
        /// <param name="patch">Patch version (ex: 1)</param>
        /// <param name="branch">Branch name (ex: beta)</param>
        /// <param name="revision">Revision number (ex: 1)</param>
        /// <param name="version">Major.Minor.Path.Revision (ex: 1.2.1.1)</param>
        /// <param name="semVer">Semantic versioning without prefix character (ex: 1.2.1-beta.1)</param>
        public static void GetVersions(string packageVersion,
            out string major, out string minor, out string patch,
            out string branch, out string revision,
            out string version, out string semVer)
        {
            var match = Regex.Match(packageVersion, @"^(?<version>(?<major>0|[1-9]\d*)\.(?<minor>0|[1-9]\d*)\.(?<patch>0|[1-9]\d*)(?:-(?<branch>[^.]+))?(?:\.(?<revision>0|[1-9]\d*))?)$");
            if (match.Success)
            {
                major = match.Groups["major"].Value;
                minor = match.Groups["minor"].Value;
                patch = match.Groups["patch"].Value;
                branch = match.Groups["branch"].Value;
                revision = match.Groups["revision"].Value;
                version = revision == string.Empty ? $"{major}.{minor}.{patch}" : $"{major}.{minor}.{patch}.{revision}";
                // The version group spans the entire anchored input, so semVer is always the
                // accepted string itself.
                semVer = match.Groups["version"].Value;
            }
            else
            {
                // On a failed match every output is an empty string rather than null.
                major = string.Empty;
                minor = string.Empty;
                patch = string.Empty;
                branch = string.Empty;
                revision = string.Empty;
                version = string.Empty;
                semVer = string.Empty;
            }
        }

        /// <summary>
        /// Gets the version strings of current application.
        /// </summary>
        /// <remarks>
        /// "Version" follow semantic versioning (http://semver.org, http://semver.org/ko/) 
        /// In "$(ProjectDir)/Version.xml", value of "Version" key (e.g. 1.2.1-beta.1)
        /// </remarks>
        /// <param name="major">Major version (ex: 1)</param>
        /// <param name="minor">Minor version (ex: 2)</param>
        /// <param name="patch">Patch version (ex: 1)</param>
        /// <param name="branch">Branch name (ex: beta)</param>
        /// <param name="revision">Revision number (ex: 1)</param>
        /// <param name="version">Major.Minor.Path.Revision (ex: 1.2.1.1)</param>
        /// <param name="semVer">Semantic versioning without prefix character (ex: 1.2.1-beta.1)</param>
        public void GetVersions(out string major, out string minor, out string patch,
            out string branch, out string revision,
            out string version, out string semVer)
        {
            // Parses this instance's abstract Version with the static overload.
            GetVersions(Version, out major, out minor, out patch, out branch, out revision, out version, out semVer);
        }

        /// <summary>
        /// Gets the Major.Minor.Patch."branch" version string of current application.
        /// </summary>
        /// <remarks>
        /// "Major", "Minor", and "Patch" values are returned from "$(ProjectDir)/Version.xml" value of "Version" key (ex: 1.2.1-beta.1)
        /// Actual result Value.<br/>
        /// Version : "0.1.1"                    => "0.1.1"<br/>
        /// Version : "0.1.11-alpha.1"           => "Alpha-0.1.11"
        /// </remarks>
        public string DisplayVersion => GetDisplayVersion(Version);

        /// <summary>
        /// Gets the "Branch-major.minor.patch" version string of current application.
        /// </summary>
        /// <remarks>
        /// "Major", "Minor", and "Patch" values are returned from "$(ProjectDir)/Version.xml" value of "Version" key (ex: 1.2.1-beta.1)
        /// Actual result Value.<br/>
        /// Version : "0.1.1"                    => "0.1.1"<br/>
        /// Version : "0.1.11-alpha.1"           => "Alpha-0.1.11"
        /// </remarks>
        public static string GetDisplayVersion(string packageVersion)
        {
            GetVersions(packageVersion, out string major, out string minor, out string patch,
                out string branch, out string revision,
                out string version, out string semVer);
            // Lowercasing and then capitalizing only the first letter normalizes the branch. For
            // example, "2.0.0-RC.3" gives branch "rc" and returns "Rc-2.0.0". The revision is
            // never part of the display string.
            branch = branch.ToLower();

            // An empty branch means the version had no pre-release part.
            if (string.IsNullOrEmpty(branch))
            {
                return $"{major}.{minor}.{patch}";
            }
            return $"{char.ToUpper(branch[0])}{branch.Substring(1)}-{major}.{minor}.{patch}";
        }

        /// <summary>
        /// Gets value indicating whether the application has been activated.
        /// </summary>
        public bool IsActive
        {
            get { return isActive; }

            // Routed through obj, whose change events the constructor forwards to PropertyChanged.
            private set { obj.SetField(ref isActive, value); }
        }

        public abstract float PixelsPerPoint
        {
            get;
        }

        /// <summary>
        /// Subclasses may override this, and the base reports no scaling.
        /// </summary>
        public virtual float Scale => 1f;

        /// <summary>
        /// Gets OS platorm this application is running on
        /// </summary>
        public abstract OSPlatform Platform { get; }



        // Events ==========

        /// <summary>
        /// Occurs when the application is initialized.
        /// </summary>
        public event EventHandler<ApplicationInitializedEventArgs> Initialized
        {
            add { eventInitialized += value; }

            remove { eventInitialized -= value; }
        }

        /// <summary>
        /// Occurs just after the application is activated.
        /// </summary>
        public event EventHandler Activated;

        /// <summary>
        /// Occurs just before the application is deactivated.
        /// </summary>
        public event EventHandler Deactivated;

        /// <summary>
        /// Occurs when the application is updated.
        /// </summary>
        public event EventHandler<ApplicationUpdateEventArgs> Update;

        /// <summary>
        /// Occures when the application is released.
        /// </summary>
        public event EventHandler<ApplicationReleasedEventArgs> Released
        {
            // Delegate.Combine with the new handler first prepends it, so Released handlers run in
            // reverse order of subscription: the one added last runs first.
            add { eventReleased = (EventHandler<ApplicationReleasedEventArgs>)Delegate.Combine(value, eventReleased); }

            remove { eventReleased -= value; }
        }

        /// <summary>
        /// Occurs when any property value has been changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Static and internal, and raised only by the Current setter.
        /// </summary>
        internal static event EventHandler CurrentChanged;

        /// <summary>
        /// Performs initialize process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void Initialize(bool isReloading, bool isPlaying)
        {
            UMLogger.Debug($"{nameof(Initialize)}: {nameof(isReloading)}={isReloading}", nameof(Application));

            // Initialized handlers run before this application joins ApplicationList and before
            // the shared modeless view models are initialized.
            eventInitialized?.Invoke(this, new ApplicationInitializedEventArgs(isReloading, isPlaying));

            // Only the first application to initialize, while the static list is still empty, sets
            // up the shared modeless view-model instances. Later ones just join the list.
            if (!ApplicationList.Any())
            {
                ModelessViewModelBase.InitializeInstances(this, isReloading);
            }
            ApplicationList.Add(this);
        }

        /// <summary>
        /// Performs release process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        protected void Release(bool isReloading)
        {
            UMLogger.Debug($"{nameof(Release)}: {nameof(isReloading)}={isReloading}", nameof(Application));

            // Removed before the emptiness check, so the last application to release is the one
            // that tears down the shared view models.
            ApplicationList.Remove(this);

            if (!ApplicationList.Any())
            {
                ModelessViewModelBase.ReleaseInstances(this, isReloading);
            }
            // Released handlers run after the shared view models are released but before the
            // services are disposed, so they can still resolve services.
            eventReleased?.Invoke(this, new ApplicationReleasedEventArgs(isReloading));

            services.Dispose();
        }

        /// <summary>
        /// Performs activate process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void Activate()
        {
            // IsActive is updated before Activated is raised, so handlers observe the new state.
            IsActive = true;
            Activated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Performs deactivate process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void Deactivate()
        {
            // IsActive is already false by the time Deactivated handlers run.
            IsActive = false;
            Deactivated?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Performs update process.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void UpdateInternal(float deltaTime)
        {
            // Passes deltaTime through unchanged, and the constructor's handler flushes the logger
            // on each call.
            Update?.Invoke(this, new ApplicationUpdateEventArgs(deltaTime));
        }

        /// <summary>
        /// Show popup.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void ShowPopupInternal(Popup popup)
        {
            // ApplicationScope makes this application Current for the duration of ShowPopup and
            // restores the previous value on dispose, even if ShowPopup throws.
            using (new ApplicationScope(this))
            {
                ShowPopup(popup);
            }
        }


        /// <summary>
        /// Show context menu.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void ShowContextMenuInternal(ContextMenu contextMenu)
        {
            // Unlike popups and windows, no ApplicationScope is opened here, so Current stays as
            // it was.
            ShowContextMenu(contextMenu);
        }

        /// <summary>
        /// Create and show new window for the specified object and dialog type.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void ShowWindowInternal(Window window, bool isDialog)
        {
            using (new ApplicationScope(this))
            {
                // The host shows the window before it is added to Windows, and only then is it
                // made active. A reloading window is added but leaves ActiveWindow unchanged.
                ShowWindow(window, isDialog);
                windows.Add(window);

                if (!window.IsReloading)
                {
                    ActiveWindow = window;
                }
            }
        }

        /// <summary>
        /// Close window.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        internal void CloseWindowInternal(Window window)
        {
            // ActiveWindow is cleared before the host closes the window, so its change handlers
            // run while the window is still in Windows.
            if (ActiveWindow == window)
            {
                ActiveWindow = null;
            }
            CloseWindow(window);
            windows.Remove(window);
        }


        /// <summary>
        /// Invokes PropertyChanged event.
        /// </summary>
        /// <param name="e">PropertyChangedEventArgs instance containing the event data.</param>
        protected virtual void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            // Overrides should call the base to keep raising PropertyChanged.
            PropertyChanged?.Invoke(this, e);
        }

        /// <summary>
        /// Invokes PropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Name of the property that has been changed.</param>
        protected void InvokePropertyChangedEvent(string propertyName)
        {
            OnPropertyChanged(new PropertyChangedEventArgs(propertyName));
        }

        #region Internal Abstract ==========

        internal abstract void SetDirty(Object assetObject);

        internal abstract void ApplyTransformModifiedProperties(UnityEngine.Transform transform,
                                                      Vector3 localPostion,
                                                      Quaternion localRotation,
                                                      Vector3 localScale);

        internal abstract string GetAssetPath(Object assetObject);

        internal abstract void PlaceGameObjectInCurrentStage(GameObject gameObject);

        /// <summary>
        /// Called by ShowPopupInternal inside an ApplicationScope.
        /// </summary>
        protected abstract void ShowPopup(Popup popup);

        protected abstract void ShowContextMenu(ContextMenu contextMenu);


        /// <summary>
        /// Create and show new window for the specified object and dialog type.
        /// </summary>
        protected abstract void ShowWindow(Window window, bool isModal);

        /// <summary>
        /// Called by CloseWindowInternal after ActiveWindow has been cleared and before the window
        /// leaves Windows.
        /// </summary>
        protected abstract void CloseWindow(Window window);

        #endregion

        #region ----- Working Procedure -----

        /// <summary>
        /// Host-provided editor state that this class only declares and never reads itself.
        /// </summary>
        internal abstract GameObject SelectionActiveGameObject { get; set; }

        internal abstract bool incrementalSnapActive { get; set; }
        internal abstract bool gridSnapActive { get; }
        internal abstract bool gridSnapEnabled { get; set; }

        internal abstract Vector3 gridSize { get; set; }

        internal abstract Vector3 move { get; set; }

        internal abstract float rotate { get; set; }

        internal abstract float scale { get; set; }

        internal abstract Vector3 WorldGridPosition(UnityEngine.Transform transform, Vector3 localPosition);

        internal abstract Vector3 Snap(Vector3 size);

        #endregion

        public abstract void SetDelayCall(Action delayAction);



        /// <summary>
        /// The setter is protected so a subclass can install a fallback, and the getter is private
        /// so the value is read only through Current.
        /// </summary>
        protected static Application DefaultCurrent { private get; set; }
        
        /// <summary>
        /// Shared by all instances. It holds applications that have initialized and not yet
        /// released, which drives the first and last checks in Initialize and Release.
        /// </summary>
        private static readonly List<Application> ApplicationList = new List<Application>();


        /// <summary>
        /// Tied to ActiveWindow only by the string in the attribute, so renaming the property
        /// requires changing this string too.
        /// </summary>
        [OnPropertyChanging("ActiveWindow")]
        private void OnActiveWindowPropertyChanging(Window value)
        {
            value?.SetDeactivated();
        }

        /// <summary>
        /// Null is ignored here, so clearing ActiveWindow neither activates nor reorders any
        /// window.
        /// </summary>
        [OnPropertyChanged("ActiveWindow")]
        private void OnActiveWindowPropertyChanged(Window value)
        {
            // reorder window so that window that has just been activated is in front of others
            if (value != null)
            {
                value.SetActivated();
                windows.Activate(value);
            }
        }


        private void Application_Update(object sender, ApplicationUpdateEventArgs e)
        {
            UMLogger.Flush();
        }

        /// <summary>
        /// Lists only service-collection keys that are Type instances. Overrides registered through
        /// OverrideService are not included.
        /// </summary>
        IEnumerable<Type> IServiceMap.ServiceTypes
        {
            get
            {
                foreach (object key in services.Keys)
                {
                    if (key is Type type)
                    {
                        yield return type;
                    }
                }
            }
        }

        /// <summary>
        /// Swaps Current to the given application and back on Dispose. Used with using, nested
        /// scopes restore each previous value in turn.
        /// </summary>
        private class ApplicationScope : IDisposable
        {
            public ApplicationScope(Application application)
            {
                // Reads through the getter, so the saved value is whatever Current returned,
                // including the DefaultCurrent fallback.
                this.previousApplication = Current;
                Current = application;
            }

            public void Dispose()
            {
                Current = previousApplication;
            }

            private readonly Application previousApplication;
        }

        /// <summary>
        /// Returned by OverrideService. Disposing it removes the override for its type, after which
        /// GetService falls back to the service collection.
        /// </summary>
        private sealed class OverrideServiceScope : IDisposable
        {
            public OverrideServiceScope(Application application, Type serviceType)
            {
                this.application = application;
                this.serviceType = serviceType;
            }

            public void Dispose()
            {
                application.overridedServiceByType.Remove(serviceType);
            }

            private readonly Application application;
            private readonly Type serviceType;
        }

        /// <summary>
        /// Holds at most one override per type and belongs to this instance, not shared between
        /// applications.
        /// </summary>
        private readonly Dictionary<Type, object> overridedServiceByType = new Dictionary<Type, object>();

        /// <summary>
        /// Throws on a null type or service, and on a type that already has an override, so
        /// overrides cannot be nested. Dispose the returned scope before overriding the same type
        /// again.
        /// </summary>
        public IDisposable OverrideService(Type serviceType, object service)
        {
            if (serviceType == null)
            {
                throw new ArgumentNullException("serviceType");
            }
            if (service == null)
            {
                throw new ArgumentNullException("service");
            }
            if (overridedServiceByType.ContainsKey(serviceType))
            {
                throw new ArgumentException(string.Format("Service '{0}' has already been overridden.", serviceType));
            }
            overridedServiceByType.Add(serviceType, service);
            return new Application.OverrideServiceScope(this, serviceType);
        }
    }
}
