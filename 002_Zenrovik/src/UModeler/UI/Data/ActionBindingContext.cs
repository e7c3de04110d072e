/*
 * Pairs an action binding's item with the current GUI event's mouse position in screen
 * coordinates; construction reads Event.current, so it must happen during GUI event handling.
 */
using UnityEngine;

namespace Zenrovik.UModeler.UI.Data
{
    public sealed class ActionBindingContext
    {
        private readonly ActionBindingItem actionBindingItem;

        internal ActionBindingContext(ActionBindingItem actionBindingItem)
        {
            this.actionBindingItem = actionBindingItem;

            this.Point = (Point)GUIUtility.GUIToScreenPoint(Event.current.mousePosition);
        }

        public FrameworkElement FrameworkElement => actionBindingItem.Element as FrameworkElement;

        public Point Point { get; }
    }
}
