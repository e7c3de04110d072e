/*
 * Static entry points for single-instance panels, all working on
 * ModelessViewModelBase.singleInstanceByType. GetInstance creates, initializes and registers an
 * instance on first request and returns the same object afterwards. ShowInstance, RepaintInstance,
 * IsInstacneVisible and CloseInstance look the instance up after the same type checks, and only
 * GetInstance and ShowInstance ever create one. Closing leaves the instance registered, so a later
 * ShowInstance reopens the same object. The Opened and Closed events are raised by
 * ModelessViewModelBase for every panel, single-instance or not.
 */
using Zenrovik.UModeler.Loggings;
using Zenrovik.UModeler.UI.ViewModels;
using System;
using Application = Zenrovik.UModeler.UI.Application;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public static class ModelessUtility
    {
        #region Public Events.

        /// <summary>
        /// Occurs after a <see cref="ModelessViewModelBase"/> is opened.
        /// </summary>
        public static event EventHandler Opened;
        /// <summary>
        /// Occurs after a <see cref="ModelessViewModelBase"/> is closed.
        /// </summary>
        public static event EventHandler Closed;
        #endregion Public Event.

        #region Public Methods - GetInstance

        /// <summary>
        /// Returns the managed single instance of <paramref name="instanceType"/>, creating it if it does not exist yet.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static ModelessViewModelBase GetInstance(Type instanceType)
        {
            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            // During serialization a missing entry is reported as an error, but execution
            // continues and the instance is still created below.
            if (ModelessViewModelBase.IsSerialization == true && ModelessViewModelBase.singleInstanceByType.Contains(instanceType) == false)
            {
                UnityEngine.Debug.LogError($"Type '{instanceType}' not found.");
            }

            // Type checks come before any lookup: the type must derive from ModelessViewModelBase
            // and carry SingleInstanceAttribute, otherwise ArgumentException is thrown.
            if (typeof(ModelessViewModelBase).IsAssignableFrom(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' cannot be used because it is not a derived type from '{typeof(ModelessViewModelBase)}'.", nameof(instanceType));
            }

            if (SingleInstanceAttribute.IsSingleInstance(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' does not have Attribute '{typeof(SingleInstanceAttribute)}' defined.", nameof(instanceType));
            }

            // An unsealed type only produces a warning and is still accepted.
            if (instanceType.IsSealed == false)
            {
                UMLogger.Warning(
                    $"Type '{instanceType}' must be '{nameof(instanceType.IsSealed)}' == '{true}'.");
            }

            // Only on first request: Activator.CreateInstance needs a public parameterless
            // constructor and throws otherwise. The instance is initialized before it is
            // registered, so an Initialize that throws leaves nothing in the registry.
            if (ModelessViewModelBase.singleInstanceByType.Contains(instanceType) == false)
            {
                ModelessViewModelBase modelessViewModelBase;

                modelessViewModelBase = Activator.CreateInstance(instanceType) as ModelessViewModelBase;
                modelessViewModelBase.Initialize();
                ModelessViewModelBase.singleInstanceByType.Add(instanceType, modelessViewModelBase);
            }

            // Later calls return this same object, also after it has been closed.
            return ModelessViewModelBase.singleInstanceByType[instanceType] as ModelessViewModelBase;
        }

        /// <summary>
        /// Returns the managed single instance of <typeparamref name="T"/>, creating it if it does not exist yet.
        /// </summary>
        public static T GetInstance<T>() where T : ModelessViewModelBase
        {
            return GetInstance(typeof(T)) as T;
        }
        #endregion Public Methods - GetInstance

        #region Public Methods - RepaintInstance

        /// <summary>
        /// If the <paramref name="instanceType"/> is in a visible state because it is managed as a singleton instance,
        /// it calls the <see cref="ModelessViewModelBase.Repaint"/> method and returns true. Returns false otherwise.
        /// </summary>
        /// <exception cref="ArgumentNullException"/>
        /// <exception cref="ArgumentException"/>
        public static bool RepaintInstance(Type instanceType)
        {
            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            if (typeof(ModelessViewModelBase).IsAssignableFrom(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' cannot be used because it is not a derived type from '{typeof(ModelessViewModelBase)}'.", nameof(instanceType));
            }

            if (SingleInstanceAttribute.IsSingleInstance(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' does not have Attribute '{typeof(SingleInstanceAttribute)}' defined.", nameof(instanceType));
            }

            // Never creates an instance: a type that was never requested, or one that is hidden,
            // just yields false.
            if (ModelessViewModelBase.singleInstanceByType.Contains(instanceType) == true)
            {
                // Repaint is forwarded only while the panel is visible, because a hidden panel has
                // no window.
                if (ModelessViewModelBase.singleInstanceByType[instanceType] is ModelessViewModelBase modelessViewModelBase)
                {
                    if (modelessViewModelBase.IsVisible == true)
                    {
                        modelessViewModelBase.Repaint();
                        return true;
                    }
                }
            }

            return false;
        }

        public static bool RepaintInstance<T>() where T : ModelessViewModelBase
        {
            return RepaintInstance(typeof(T));
        }
        #endregion Public Methods - GetInstance

        #region Public Methods - ShowInstance

        /// <summary>
        /// Creates the instance if needed, then opens it when hidden or activates its window when
        /// already shown, and returns it either way. A null application throws from Show only on
        /// the hidden path.
        /// </summary>
        public static ModelessViewModelBase ShowInstance(Type instanceType, Application application)
        {
            ModelessViewModelBase instance;

            instance = GetInstance(instanceType);
            if (instance.IsVisible == false)
            {
                instance.Show(application);
            }
            else
            {
                instance.Focus();
            }

            return instance;
        }

        public static T ShowInstance<T>(Application application) where T : ModelessViewModelBase
        {
            return ShowInstance(typeof(T), application) as T;
        }
        #endregion Public Methods - ShowInstance

        #region Public Methods - CloseInstance

        /// <summary>
        /// Returns whether the managed single instance of <paramref name="instanceType"/> exists and is visible.
        /// </summary>
        /// <param name="instanceType"></param>
        public static bool IsInstacneVisible(Type instanceType)
        {
            // Applies the same argument checks as GetInstance, but a type that was never requested
            // simply reports false.
            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            if (typeof(ModelessViewModelBase).IsAssignableFrom(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' cannot be used because it is not a derived type from '{typeof(ModelessViewModelBase)}'.", nameof(instanceType));
            }

            if (SingleInstanceAttribute.IsSingleInstance(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' does not have Attribute '{typeof(SingleInstanceAttribute)}' defined.", nameof(instanceType));
            }

            if (ModelessViewModelBase.singleInstanceByType.Contains(instanceType) == true &&
                ((ModelessViewModelBase.singleInstanceByType[instanceType] as ModelessViewModelBase).IsVisible == true))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Closes without saving, resetting, or confirming.
        /// </summary>
        /// <param name="instanceType"></param>
        public static void CloseInstance(Type instanceType)
        {
            if (instanceType == null)
            {
                throw new ArgumentNullException(nameof(instanceType));
            }

            if (typeof(ModelessViewModelBase).IsAssignableFrom(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' cannot be used because it is not a derived type from '{typeof(ModelessViewModelBase)}'.", nameof(instanceType));
            }

            if (SingleInstanceAttribute.IsSingleInstance(instanceType) == false)
            {
                throw new ArgumentException(
                    $"Type '{instanceType}' does not have Attribute '{typeof(SingleInstanceAttribute)}' defined.", nameof(instanceType));
            }

            // Unlike TryCloseInstance, both a missing registration and a hidden instance throw
            // InvalidOperationException.
            if (ModelessViewModelBase.singleInstanceByType.Contains(instanceType) == false)
            {
                throw new InvalidOperationException(
                    $"Type '{instanceType}' is not already in the shown state, so the Method '{nameof(CloseInstance)}' cannot be executed.");
            }

            if (ModelessViewModelBase.singleInstanceByType[instanceType] is ModelessViewModelBase instance)
            {
                if (instance.IsVisible == false)
                {
                    throw new InvalidOperationException(
                        $"Type  '{instanceType}' is not already in the shown state, so the Method '{nameof(CloseInstance)}' cannot be executed.");
                }

                // Closing goes through the window; the instance stays registered and, being
                // single-instance, is not disposed.
                instance.Close();
            }
        }

        /// <summary>
        /// Closes without saving, resetting, or confirming.
        /// </summary>
        /// <param name="instanceType"></param>
        /// <returns>If the window exists and is visible, it will be closed and true returns, otherwise false returns.</returns>
        public static bool TryCloseInstance(Type instanceType)
        {
            // Argument errors still throw from IsInstacneVisible; only the not-registered and
            // not-shown cases become false.
            if (IsInstacneVisible(instanceType))
            {
                CloseInstance(instanceType);
                return true;
            }

            return false;
        }
        #endregion Public Methods - CloseInstance

        #region Internal Methods - CollectionWindowEvent

        /// <summary>
        /// Invokes the <see cref="ModelessUtility.Opened"/> event. Only called from <see cref="ModelessViewModelBase"/>.
        /// </summary>
        /// <param name="instance"></param>
        internal static void InvokeOpenedEvent(ModelessViewModelBase instance)
        {
            // The sender is the panel itself, and the EventArgs carries no data.
            Opened?.Invoke(instance, EventArgs.Empty);
        }

        /// <summary>
        /// Invokes the <see cref="ModelessUtility.Closed"/> event. Only called from <see cref="ModelessViewModelBase"/>.
        /// </summary>
        /// <param name="instance"></param>
        internal static void InvokeClosedEvent(ModelessViewModelBase instance)
        {
            Closed?.Invoke(instance, EventArgs.Empty);
        }
        #endregion Internal Methods - CollectionWindowEvent
    }
}
