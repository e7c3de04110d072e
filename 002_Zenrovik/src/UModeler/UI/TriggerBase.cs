/*
 * Base for triggers that apply Setters and run Actions on elements. Attach creates a per-element
 * item through OnAttach and applies the trigger at once if that item already matches. It then
 * reacts to the item's Changed events by applying or undoing the trigger. Detach undoes an active
 * trigger and releases the item.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
    public abstract class TriggerBase
    {
        protected abstract TriggerItemBase OnAttach(FrameworkElement frameworkElement);
        protected abstract void OnDetach(FrameworkElement frameworkElement, TriggerItemBase triggerItem);

        protected TriggerBase()
        {
            // Both collections receive the same private key object, created per trigger. This
            // depends on field initializers running before the constructor body, so key is already
            // set here.
            Setters = new SetterCollection(typeof(UIElement), key);
            Actions = new ActionCollection(typeof(UIElement), key);
        }

        private readonly Dictionary<FrameworkElement, TriggerItemBase> itemByElement = new Dictionary<FrameworkElement, TriggerItemBase>();

        private readonly object key = new object();

        private string name = string.Empty;

        public string Name { get => name; set => name = value ?? throw new ArgumentNullException("value"); }
        public SetterCollection Setters { get; }
        public ActionCollection Actions { get; }

        internal TriggerItemBase GetItem(FrameworkElement frameworkElement)
        {
            // Throws KeyNotFoundException for an element that is not attached.
            return itemByElement[frameworkElement];
        }

        internal void Attach(FrameworkElement frameworkElement)
        {
            TriggerItemBase item = OnAttach(frameworkElement);
            // Dictionary.Add throws if the element is already attached, so each element may be
            // attached only once.
            itemByElement.Add(frameworkElement, item);

            if (item.IsEqual)
            {
                InvokeTrigger(frameworkElement);
            }
            // Subscribing only after the first check means the initial apply happens once, through
            // InvokeTrigger above and not through the event.
            item.Changed += TriggerItem_Changed;
        }

        internal void Detach(FrameworkElement frameworkElement)
        {
            TriggerItemBase item = itemByElement[frameworkElement];
            // The steps run in the reverse of Attach: remove the element from the map,
            // unsubscribe, undo if the trigger is active, then dispose the item when it is
            // IDisposable.
            itemByElement.Remove(frameworkElement);
            OnDetach(frameworkElement, item);
            item.Changed -= TriggerItem_Changed;

            if (item.IsEqual)
            {
                InvokeUntrigger(frameworkElement);
            }
            (item as IDisposable)?.Dispose();
        }

        internal void Validate(Type elementType)
        {
            OnValidate(elementType);
        }

        internal int Order { get; set; }

        protected virtual void OnValidate(Type elementType)
        {

        }

        private void TriggerItem_Changed(object sender, EventArgs e)
        {
            var item = sender as TriggerItemBase;
            if (item != null)
            {
                if (item.IsEqual)
                {
                    InvokeTrigger(item.FrameworkElement);
                }
                else
                {
                    InvokeUntrigger(item.FrameworkElement);
                }
            }
        }

        private void InvokeTrigger(FrameworkElement frameworkElement)
        {
            foreach (var setter in Setters)
            {
                // Each setter is stamped with this trigger's Order before it is added, so the
                // element can rank setters that come from several triggers.
                setter.Order = Order;
                frameworkElement.AddPropertySetter(setter);
            }

            foreach (var action in Actions)
            {
                action.Enter(frameworkElement);
            }
        }

        private void InvokeUntrigger(FrameworkElement frameworkElement)
        {
            foreach (var setter in Setters)
            {
                frameworkElement.RemovePropertySetter(setter);
            }

            foreach (var action in Actions)
            {
                action.Exit(frameworkElement);
            }
        }
    }
}
