/*
 * Gives a list item an optional Action that runs on a left double-click, invoked with the item's
 * DataContext. The double-click is accepted only while Action is set.
 */
using System;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public class ListBoxItem : SelectorItem
    {
        public static readonly UIElementProperty ActionProperty = UIElementProperty.Register<ListBoxItem, IAction>("Action");

        public IAction Action
        {
            get
            {
                return (IAction)this.GetValue(ActionProperty);
            }
            set
            {
                this.SetValue(ActionProperty, value);
            }
        }

        public ListBoxItem()
        {
            InputActions.Add(new MouseDoubleClickAction()
            {
                Button = MouseButtons.Left,
                Action = new RelayAction(Action_Invoke, Action_CanInvoke)
            });
        }

        /// <summary>
        /// This guard keeps Action_Invoke from running with a null Action.
        /// </summary>
        private bool Action_CanInvoke(object arg) => Action != null;

        private void Action_Invoke(object obj)
        {
            Action.Invoke(DataContext);
        }
    }
}
