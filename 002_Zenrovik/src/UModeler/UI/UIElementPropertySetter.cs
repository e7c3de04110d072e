/*
 * Pairs a UIElementProperty, given directly or through a UIElementPropertyKey, with a value.
 * Changed is raised only when Value is set to something object.Equals treats as different. Order
 * starts at int.MaxValue until a trigger stamps its own Order.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public sealed class UIElementPropertySetter
    {
        private object value;

        public UIElementPropertySetter(UIElementProperty property, object value)
        {
            Property = property ?? throw new ArgumentNullException("property");
            this.value = value;
        }

        /// <summary>
        /// Only this constructor sets PropertyKey; with the other constructor it stays null.
        /// </summary>
        public UIElementPropertySetter(UIElementPropertyKey propertyKey, object value)
        {
            PropertyKey = propertyKey ?? throw new ArgumentNullException("propertyKey");
            Property = propertyKey.Property;
            this.value = value;
        }

        public UIElementProperty Property { get; }

        public object Value
        {
            get => value;
            set
            {
                if (!object.Equals(this.value, value))
                {
                    this.value = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        internal int Order { get; set; } = int.MaxValue;

        public event EventHandler Changed;

        internal UIElementPropertyKey PropertyKey { get; }
    }
}
