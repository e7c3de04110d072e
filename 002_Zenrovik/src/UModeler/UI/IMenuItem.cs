/*
 * Menu entry contract: label, nested items, action, visible, checked and enabled state, and an
 * icon object.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.UModeler.UI
{
    public interface IMenuItem
    {
        string DisplayName { get; }
        IEnumerable<IMenuItem> MenuItems { get; }
        IAction Action { get; }
        bool IsVisible { get; }
        bool IsChecked { get; }
        bool IsEnabled { get; }
        object Icon { get; }
    }
}
