/*
 * Binds an action property (such as a button's Action) to a method of the data source, found by
 * MethodPath, and optionally to a bool property at CanMethodPath that says whether the method can
 * run. Each element gets its own ActionBindingItem, which is the bound IAction.
 */
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Data
{
    public class ActionBinding : BindingBase
    {
        private readonly Dictionary<UIElement, ActionBindingItem> itemByElement = new Dictionary<UIElement, ActionBindingItem>();

        public ActionBinding(string methodPath)
        {
            this.MethodPath = methodPath ?? throw new System.ArgumentNullException(nameof(methodPath));
        }

        public string MethodPath { get; }

        public string CanMethodPath { get; set; } = string.Empty;

        public override BindingMode Mode => BindingMode.ReadOnly;

        protected override void OnAttach(UIElement element, UIElementProperty property)
        {
            this.itemByElement.Add(element, new ActionBindingItem(element, property, this));
        }

        protected override void OnDetach(UIElement element)
        {
            var item = this.itemByElement[element];
            this.itemByElement.Remove(element);
            item.Dispose();
        }

        protected override object OnGetValue(UIElement element)
        {
            return this.itemByElement.TryGetValue(element, out var item) ? item : (object)System.DBNull.Value;
        }
    }
}
