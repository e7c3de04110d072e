/*
 * Keeps a static registry of editable mesh components and tracks which of them the editor
 * selection targets, raising static events as meshes are registered, enabled, disabled or
 * unregistered and as the target changes. Initialize must run first: it restores meshes and the
 * active hotspot from cache objects in the scene, marks the registry ready and replays Enabled for
 * enabled meshes. Until then Sync, Refresh and the selection setters throw, while Register,
 * Unregister and the enable/disable hooks do nothing. Sync, Currents and ActiveCurrent share the
 * selection fields and follow one pattern: exit the old active mesh, assign, enter the new one,
 * raise CurrentChanged. Release undoes Initialize, disabling meshes and backing the registry up
 * into a new cache.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.UI;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Represents the shared CyneZaEditableMeshEvents class that handles events of editable meshes.
    /// </summary>
    public static class CyneZaEditableMeshEvents
    {
        /// <summary>
        /// Registry of known meshes; the set stores each mesh once, and All hands out a fresh array
        /// copy on every call.
        /// </summary>
        private static readonly HashSet<CyneZaEditableMesh> objs = new HashSet<CyneZaEditableMesh>();
        /// <summary>
        /// activeCurrent is set only when exactly one mesh is selected and it is enabled, while
        /// current is simply the first selected mesh, enabled or not.
        /// </summary>
        private static CyneZaEditableMesh activeCurrent;
        private static CyneZaEditableMesh current;
        private static CyneZaHotspot? activeLayout;
        private static GameObject? currentObject;
        /// <summary>
        /// Start as empty arrays rather than null so the SequenceEqual and Length checks work
        /// before the first selection arrives.
        /// </summary>
        private static CyneZaEditableMesh[] currents = new CyneZaEditableMesh[0];
        private static GameObject[] currentObjects = new GameObject[0];

        private static Func<bool> isPrefabFunc = () => false;

        /// <summary>
        /// Occurs when the object is initialized.
        /// </summary>
        public static event EventHandler<InitializedEventArgs>? Initialized;

        /// <summary>
        /// Occurs when the object is registered.
        /// </summary>
        public static event EventHandler<ItemEventArgs<CyneZaEditableMesh>>? Registered;

        /// <summary>
        /// Occurs when the object is enabled.
        /// </summary>
        public static event EventHandler<ItemEventArgs<CyneZaEditableMesh>>? Enabled;

        /// <summary>
        /// Occurs when the object is disabled.
        /// </summary>
        public static event EventHandler<ItemEventArgs<CyneZaEditableMesh>>? Disabled;

        /// <summary>
        /// Occurs when the object is unregistered.
        /// </summary>
        public static event EventHandler<ItemReleasedEventArgs<CyneZaEditableMesh>>? Unregistered;

        /// <summary>
        /// Occurs when the object is released.
        /// </summary>
        public static event EventHandler<ReleasedEventArgs>? Released;

        /// <summary>
        /// Occurs when the current object is changed.
        /// </summary>
        public static event EventHandler? CurrentChanged;

        /// <summary>
        /// Raised by PrefabStatusChange with the mesh as sender, unlike most events here, which
        /// pass a null sender.
        /// </summary>
        public static event EventHandler? PrefabStatusChanged;

        /// <summary>
        /// Raised by ElementSelectionChange with the mesh as sender.
        /// </summary>
        public static event EventHandler? ElementSelectionChanged;

        /// <summary>
        /// Check whether the item has been registered.
        /// </summary>
        /// <param name="item">The item to check.</param>
        /// <returns>true if the item has been registered; otherwise, false.</returns>
        public static bool Contains(CyneZaEditableMesh item)
        {
            return objs.Contains(item);
        }

        /// <summary>
        /// Gets the item being targeted.
        /// </summary>
        public static CyneZaEditableMesh? Current
        {
            get { return current; }
        }

        /// <summary>
        /// Gets or sets the active hotspot.
        /// </summary>
        public static CyneZaHotspot? ActiveHotspot
        {
            get { return activeLayout; }
            set { activeLayout = value; }
        }

        /// <summary>
        /// Gets the object being targeted.
        /// </summary>
        public static GameObject? CurrentObject
        {
            get { return currentObject; }
        }

        /// <summary>
        /// Gets the object being targeted all.
        /// </summary>
        public static GameObject[] CurrentObjects
        {
            get { return currentObjects; }
        }

        /// <summary>
        /// Gets or sets the active item being targeted.
        /// </summary>
        /// <exception cref="InvalidOperationException">
        /// '<see cref="CyneZaEditableMeshEvents"/>' is not available because it is not initialized.
        /// </exception>
        public static CyneZaEditableMesh ActiveCurrent
        {
            get { return activeCurrent; }
            internal set
            {
                if (!IsInitialized)
                {
                    throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' is not available because it is not initialized.");
                }
                else if (activeCurrent != value)
                {
                    // Exit is raised on the old mesh before the fields change, so its handlers
                    // still see it as active.
                    if (activeCurrent != null)
                    {
                        activeCurrent.InvokeExitEventHandler();
                    }
                    activeCurrent = value;
                    // Only current follows the new value; currentObjects and currents are left
                    // untouched, so they may still list other objects.
                    current = value;
                    if (activeCurrent != null)
                    {
                        activeCurrent.InvokeEnteredEventHandler();
                        activeCurrent.ElementSelectionChanged();
                    }
                    // Raised once after both exit and enter, including when the active mesh
                    // becomes null.
                    CurrentChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets or sets the list of active items being targeted.
        /// </summary>
        /// <exception cref="ArgumentNullException">An attempt was made to set the public current objects to 'null'.</exception>
        /// <exception cref="InvalidOperationException">
        /// '<see cref="CyneZaEditableMeshEvents"/>' is not available because it is not initialized.
        /// </exception>
        public static CyneZaEditableMesh[] Currents
        {
            get { return currents; }
            private set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(value));
                }
                else if (!IsInitialized)
                {
                    throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' is not available because it is not initialized.");
                }
                else if (currents != value)
                {
                    if (activeCurrent != null)
                    {
                        activeCurrent.InvokeExitEventHandler();
                    }
                    currents = value;
                    // For example, [A, B] gives current A and no active mesh, and [A] with A
                    // disabled gives current A and no active mesh.
                    current = currents.Length >= 1 ? currents[0] : null;
                    activeCurrent = currents.Length == 1 && currents[0].IsEnabled ? currents[0] : null;
                    if (activeCurrent != null)
                    {
                        activeCurrent.InvokeEnteredEventHandler();
                        activeCurrent.ElementSelectionChanged();
                    }
                    CurrentChanged?.Invoke(null, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Gets the enumerable for all items this are currently available.
        /// </summary>
        public static CyneZaEditableMesh[] All
        {
            get { return objs.ToArray(); }
        }

        /// <summary>
        /// Gets whether this object is initialized.
        /// </summary>
        public static bool IsInitialized { get; private set; }

        [EditorBrowsable(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Sync(params GameObject[] gameObjects)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' is not available because it is not initialized.");
            }
            else if (gameObjects == null)
            {
                throw new ArgumentNullException(nameof(gameObjects));
            }
            // This part is important. Event occurs only when objects in the selected state are changed.
            else if (!currentObjects.SequenceEqual(gameObjects))
            {
                if (activeCurrent != null)
                {
                    activeCurrent.InvokeExitEventHandler();
                }
                currentObjects = gameObjects;
                // Objects without the component are dropped. Selecting [cube, meshObj] where only
                // meshObj has one gives currentObjects of length 2 and currents [mesh]. current
                // and activeCurrent (if enabled) become that mesh, while currentObject is the
                // cube.
                currents = gameObjects.Select(item => item.GetComponent<CyneZaEditableMesh>()).Where(item => item != null).ToArray();
                current = currents.Length >= 1 ? currents[0] : null;
                currentObject = gameObjects.Length >= 1 ? gameObjects[0] : null;
                activeCurrent = currents.Length == 1 && currents[0].IsEnabled ? currents[0] : null;
                if (activeCurrent != null)
                {
                    activeCurrent.InvokeEnteredEventHandler();
                    activeCurrent.ElementSelectionChanged();
                    // A selected mesh not yet known is registered immediately, which also raises
                    // Registered.
                    if (!objs.Contains(activeCurrent))
                    {
                        Register(activeCurrent);
                    }
                }
                CurrentChanged?.Invoke(null, EventArgs.Empty);
            }
        }

        internal static void PrefabStatusChange(CyneZaEditableMesh editableMesh)
        {
            UMLogger.Debug($"{nameof(PrefabStatusChange)}: {editableMesh.IsCheckActivate()} : {editableMesh.GUID} : {editableMesh.GetHashCode()}", nameof(CyneZaEditableMesh));
            PrefabStatusChanged?.Invoke(editableMesh, EventArgs.Empty);
        }

        internal static void ElementSelectionChange(CyneZaEditableMesh editableMesh)
        {
            ElementSelectionChanged?.Invoke(editableMesh, EventArgs.Empty);
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Register(CyneZaEditableMesh item)
        {
            // Before initialization the call is ignored rather than thrown, so even a null item
            // passes silently then.
            if (IsInitialized)
            {
                if (item == null)
                {
                    throw new ArgumentNullException(nameof(item));
                }
                else if (!objs.Contains(item))
                {
                    objs.Add(item);
                    Registered?.Invoke(null, new ItemEventArgs<CyneZaEditableMesh>(item));
                }
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Unregister(CyneZaEditableMesh item)
        {
            if (IsInitialized)
            {
                // Register uses UnityEngine.Object's ==, which also treats destroyed components as
                // null. ReferenceEquals here rejects only a real null reference, so a destroyed
                // mesh can still be removed from the set.
                if (ReferenceEquals(item, null))
                {
                    throw new ArgumentNullException(nameof(item));
                }
                else if (objs.Contains(item))
                {
                    objs.Remove(item);
                    // Handlers receive the mesh's isDisposedInternal flag along with the mesh.
                    Unregistered?.Invoke(null, new ItemReleasedEventArgs<CyneZaEditableMesh>(item, item.isDisposedInternal));
                }
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void InvokeEnabledEvent(CyneZaEditableMesh item)
        {
            if (IsInitialized)
            {
                Enabled?.Invoke(null, new ItemEventArgs<CyneZaEditableMesh>(item));
                // Enabled is raised first. The mesh becomes active only when the selection holds
                // exactly one object and it is this mesh's GameObject, and the setter then raises
                // exit, enter and CurrentChanged.
                if (CurrentObjects.Length == 1 && CurrentObject == item.gameObject)
                {
                    ActiveCurrent = item;
                }
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void InvokeDisabledEvent(CyneZaEditableMesh item)
        {
            if (IsInitialized)
            {
                Disabled?.Invoke(null, new ItemEventArgs<CyneZaEditableMesh>(item));
                // A mesh selected together with other objects was never made active, so only the
                // single-selection case clears it.
                if (CurrentObjects.Length == 1 && CurrentObject == item.gameObject)
                {
                    ActiveCurrent = null;
                }
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Initialize(Func<bool> isPrefab, IServiceProvider serviceProvider, bool isReloading)
        {
            if (IsInitialized)
            {
                throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' has already been initialized.");
            }

            // Passing false skips inactive objects. Each cache refills objs and may set
            // activeLayout by ref, then is disposed so it is restored only once.
            var caches = UnityEngine.Object.FindObjectsOfType<CyneZaEditableMeshCache>(false);
            if (caches != null && caches.Length > 0)
            {
                foreach (var item in caches)
                {
                    item.Restore(objs, ref activeLayout);
                    item.Dispose();
                }
            }

            // The null check comes after the caches were restored, so a null callback throws with
            // objs already filled and IsInitialized still false.
            isPrefabFunc = isPrefab ?? throw new ArgumentNullException(nameof(isPrefab));
            if (objs != null && objs.Count > 0)
            {
                // The query is deferred and runs in the loop below after IsInitialized is true,
                // which is required because InvokeEnabledEvent does nothing before that. Destroyed
                // entries are filtered out.
                var enabledObjects = objs.Where(item => item != null && item.IsEnabled);

                // Set before Initialized is raised so handlers can call members that require
                // initialization.
                IsInitialized = true;
                Initialized?.Invoke(null, new InitializedEventArgs(serviceProvider, isReloading));
                foreach (var item in enabledObjects)
                {
                    InvokeEnabledEvent(item);
                }
            }
            else
            {
                IsInitialized = true;
                Initialized?.Invoke(null, new InitializedEventArgs(serviceProvider, isReloading));
            }
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Release(bool isReloading)
        {
            if (!IsInitialized)
            {
                throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' has already been released.");
            }

            // The cache is created before anything is torn down so it can receive the registry
            // afterwards.
            var cache = CyneZaEditableMeshCache.Create();
            var enabledObjects = objs.Where(item => item.IsEnabled);
            // The active mesh is cleared while still initialized, since the setter throws once
            // IsInitialized is false; it gets its exit callback here.
            ActiveCurrent = null;
            foreach (var item in enabledObjects)
            {
                InvokeDisabledEvent(item);
            }
            // Backup must precede Clear, or the cache would receive an empty set. currentObjects,
            // currents and current are not reset by Release.
            cache.Backup(objs, activeLayout);
            objs.Clear();
            IsInitialized = false;
            Released?.Invoke(null, new ReleasedEventArgs(isReloading));
        }

        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static void Refresh()
        {
            if (!CyneZaEditableMeshEvents.IsInitialized)
            {
                throw new InvalidOperationException($"'{nameof(CyneZaEditableMeshEvents)}' is not available because it is not initialized.");
            }

            // Iterating a copy lets InvokeRefresh register or unregister meshes without breaking
            // the enumeration.
            foreach (var item in objs.ToArray())
            {
                // IsClosing is read on each pass, so setting it during a refresh skips the
                // remaining meshes.
                if (item != null && !CyneZaEditableMeshEvents.IsClosing)
                {
                    item?.InvokeRefresh();
                }
            }
        }

        /// <summary>
        /// A settable flag read by Refresh; neither Initialize nor Release resets it.
        /// </summary>
        [EditorBrowsableAttribute(EditorBrowsableState.Never)] // 사용자에 의한 사용 불가
        internal static bool IsClosing { get; set; } = false;
    }
}
