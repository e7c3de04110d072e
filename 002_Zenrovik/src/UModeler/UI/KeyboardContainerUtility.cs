/*
 * Keeps each container's tab-stop list in step with a read-only KeyboardContainer value attached
 * to framework elements. When the value changes on a control, the change callback removes the
 * control from the old container and adds it to the new one. Writes go through the private key,
 * via Set and Reset.
 */
using Zenrovik.UModeler.UI;

namespace Zenrovik.UModeler.UI
{
    internal sealed class KeyboardContainerUtility
    {
        private static readonly UIElementPropertyKey KeyboardContainerPropertyKey = UIElementProperty.RegisterAttachedReadOnly<KeyboardContainerUtility, KeyboardContainer, FrameworkElement>("GetKeyboardContainer", new FrameworkElementPropertySettings<FrameworkElement, KeyboardContainer>(FrameworkElementPropertyFlags.Inherits)
        {
            ChangedCallback = new UIElementPropertyChangedCallback<FrameworkElement, KeyboardContainer>(KeyboardContainerPropertyChangedCallback)
        });

        public static readonly UIElementProperty KeyboardContainerProperty = KeyboardContainerPropertyKey.Property;

        /// <summary>
        /// Elements that are not controls still carry the value, but this callback ignores them.
        /// </summary>
        private static void KeyboardContainerPropertyChangedCallback(FrameworkElement frameworkElement, KeyboardContainer oldValue, KeyboardContainer newValue)
        {
            Control? control = frameworkElement as Control;
            if (control != null)
            {
                // A container never lists its own owner, and only controls that are both tab stops
                // and focusable are listed. The same test on both sides keeps adds and removes
                // paired.
                if (oldValue != null && oldValue.Owner != control && control.IsTabStop && control.IsFocusable)
                {
                    oldValue.RemoveTabStop(control);
                }

                if (newValue != null && newValue.Owner != control && control.IsTabStop && control.IsFocusable)
                {
                    newValue.AddTabStop(control);
                }
            }
        }

        public static KeyboardContainer? GetKeyboardContainer(FrameworkElement frameworkElement)
        {
            return (KeyboardContainer?)frameworkElement.GetValue(KeyboardContainerProperty);
        }

        public static void SetKeyboardContainer(Control control, KeyboardContainer? value)
        {
            control.SetValue(KeyboardContainerPropertyKey, value);
        }

        public static void ResetKeyboardContainer(Control control)
        {
            control.ResetValue(KeyboardContainerPropertyKey);
        }
    }
}
