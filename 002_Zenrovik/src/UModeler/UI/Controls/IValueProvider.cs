/*
 * Supplies a value computed for a given UI element.
 */
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public interface IValueProvider
    {
        object GetValue(UIElement element);
    }
}
