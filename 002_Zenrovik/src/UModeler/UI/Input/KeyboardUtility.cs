/*
 * Gives static helpers for modifier and key checks, mostly read from the current Unity IMGUI
 * event. It also keeps its own Caps Lock and Shift flags and raises a static PropertyChanged when
 * they are set. On macOS, Shift is read from the stored flag instead of the event. The cancel and
 * focus key tests are built on the modifier checks.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;
    using System.ComponentModel;
    using System.Runtime.InteropServices;
    using Zenrovik.UModeler.Models;
    using Event = UnityEngine.Event;
    using KeyCode = UnityEngine.KeyCode;

    public static class KeyboardUtility
    {
        /// <summary>
        /// Stores field changes for this static class. Its PropertyChanged is wired to the static
        /// event in the static constructor.
        /// </summary>
        private static readonly PropertiesObject obj;

        static KeyboardUtility()
        {
            KeyboardUtility.obj = new PropertiesObject(typeof(KeyboardUtility));
            KeyboardUtility.obj.PropertyChanged += InvokePropertyChangedEvent;
        }

        public static event PropertyChangedEventHandler PropertyChanged;

        private static Boolean isCapsLock;
        public static Boolean IsCapsLock
        {
            get => KeyboardUtility.isCapsLock;
            internal set
            {
                // Set through obj so that the property name reaches obj.PropertyChanged and then
                // the static event.
                KeyboardUtility.obj.SetField(ref KeyboardUtility.isCapsLock, value, nameof(KeyboardUtility.IsCapsLock));
            }
        }

        private static Boolean isShift;
        public static Boolean IsShift
        {
            get => KeyboardUtility.isShift;
            internal set
            {
                KeyboardUtility.obj.SetField(ref KeyboardUtility.isShift, value, nameof(KeyboardUtility.IsShift));
            }
        }

        private static void InvokePropertyChangedEvent(String propertyName)
        {
            // Sender is null because the event belongs to a static class.
            KeyboardUtility.PropertyChanged?.Invoke(null, new PropertyChangedEventArgs(propertyName));
        }

        public static Boolean IsKeyDown(KeyCode keyCode)
        {
            return false;
        }

        public static Boolean IsCtrlPressed()
        {
            return Event.current.control;
        }

        public static Boolean IsAltPressed()
        {
            return Event.current.alt;
        }

        public static Boolean IsShiftPressed()
        {
            // On macOS the value comes from the IsShift flag instead of the current event, so it
            // depends on whatever code sets that flag.
            if (Application.Current?.Platform == OSPlatform.OSX)
            {
                return KeyboardUtility.IsShift;
            }

            // Returns false when there is no current event, for example outside an IMGUI callback.
            return Event.current != null && Event.current.shift;
        }

        public static Boolean IsSpacePressed()
        {
            return false;
        }

        /// <summary>
        /// Escape counts as cancel only without Shift, so Shift+Escape is not a cancel.
        /// </summary>
        public static Boolean IsCancelKeyDown(KeyCode key)
        {
            return key == KeyCode.Escape && !KeyboardUtility.IsShiftPressed();
        }

        public static Boolean IsFocusKeyDown(KeyCode key)
        {
            // F counts as focus only with none of Shift, Ctrl or Alt held, so Ctrl+F does not
            // match.
            return key == KeyCode.F && !KeyboardUtility.IsShiftPressed() && !KeyboardUtility.IsCtrlPressed() && !KeyboardUtility.IsAltPressed();
        }
    }
}
