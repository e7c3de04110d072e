/*
 * Untyped and typed handler delegates for UI element events, and a routing direction of none,
 * bubbling or tunneling.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    public delegate void UIElementEventHandler(object sender, UIElementEventArgs args);
    public delegate void UIElementEventHandler<T>(object sender, T args) where T : UIElementEventArgs;

    public enum CallbackDirection
    {
        None,
        Bubbling,
        Tunneling,
    }
}
