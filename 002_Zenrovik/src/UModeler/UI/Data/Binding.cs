/*
 * Binds one property of each attached UI element to a value reached through a source path, with
 * one BindingItem per element supplying and storing that value. Reads flow from the item through
 * FallbackValue and the optional converter into the element, and the element refreshes the bound
 * property whenever the item reports a change. Writes flow the other way: a change of the bound
 * property on the element is converted back and stored into the item. Mode decides which of the
 * two directions run.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Data
{
    public class Binding : BindingBase
    {
        public Binding(string sourcePath)
        {
            // A null path throws at once, so every BindingItem built from SourcePath gets a
            // non-null path.
            SourcePath = sourcePath ?? throw new ArgumentNullException(nameof(sourcePath));
        }

        public Binding(string sourcePath, BindingMode bindingMode)
            : this(sourcePath)
        {
            this.Mode = bindingMode;
        }

        public string SourcePath { get; }

        /// <summary>
        /// Only the two-argument constructor sets this; the one-argument form leaves the enum's
        /// default value.
        /// </summary>
        public override BindingMode Mode { get; }

        public IValueConverter ValueConverter { get; set; }

        /// <summary>
        /// DBNull marks "no value". When the item yields DBNull, this value is returned instead,
        /// and leaving it at DBNull passes DBNull through.
        /// </summary>
        public object FallbackValue { get; set; } = System.DBNull.Value;

        /// <summary>
        /// Both maps are keyed by the attached element, and OnAttach and OnDetach fill and empty
        /// them together.
        /// </summary>
        private readonly Dictionary<UIElement, UIElementProperty> propertyByElement = new Dictionary<UIElement, UIElementProperty>();
        private readonly Dictionary<UIElement, BindingItem> bindingItemByElement = new Dictionary<UIElement, BindingItem>();

        protected override void OnAttach(UIElement element, UIElementProperty property)
        {
            var bindingItem = new BindingItem(element, property, this, SourcePath);
            bindingItem.ValueChanged += BindingItem_ValueChanged;

            element.PropertyChanged += UIElement_PropertyChanged;

            // Dictionary.Add throws ArgumentException if the same element is attached to this
            // binding twice.
            bindingItemByElement.Add(element, bindingItem);
            propertyByElement.Add(element, property);
        }

        protected override void OnDetach(UIElement element)
        {
            // Indexing throws KeyNotFoundException for an element that was never attached.
            var bindingItem = bindingItemByElement[element];

            propertyByElement.Remove(element);
            bindingItemByElement.Remove(element);

            element.PropertyChanged -= UIElement_PropertyChanged;

            bindingItem.ValueChanged -= BindingItem_ValueChanged;
            bindingItem.Dispose();
        }

        protected override object OnGetValue(UIElement element)
        {
            if (bindingItemByElement.ContainsKey(element) == false)
            {
                throw new System.Collections.Generic.KeyNotFoundException();
            }

            if (Mode == BindingMode.ReadWrite || Mode == BindingMode.ReadOnly)
            {
                var rawValue = bindingItemByElement[element].GetValue();
                var value = rawValue is System.DBNull ? FallbackValue : rawValue;

                if (ValueConverter != null)
                {
                    var property = propertyByElement[element];

                    return Convert(value, property.PropertyType);
                }
                else
                {
                    return value;
                }
            }
            else
            {
                // WriteOnly, and any mode other than ReadWrite or ReadOnly, gives DBNull, so the
                // source supplies no value to the element.
                return System.DBNull.Value;
            }
        }

        private void BindingItem_ValueChanged(object sender, System.EventArgs e)
        {
            if (Mode == BindingMode.ReadWrite || Mode == BindingMode.ReadOnly)
            {
                if (sender is BindingItem bindingItem)
                {
                    UIElement element = bindingItem.Element;
                    UIElementProperty property = propertyByElement[element];

                    // The element's handler is removed during the refresh, so the refreshed value
                    // is not taken for an edit and written straight back into the source.
                    element.PropertyChanged -= UIElement_PropertyChanged;
                    element.RefreshValue(property);
                    element.PropertyChanged += UIElement_PropertyChanged;
                }
            }
        }

        private void UIElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
        {
            bool canWriteBack = Mode == BindingMode.ReadWrite || Mode == BindingMode.WriteOnly;

            if (e.IsReadOnly == false && canWriteBack && sender is UIElement element)
            {
                UIElementProperty property = propertyByElement[element];

                // Only a change to the bound property is written back; other properties of the
                // same element are ignored.
                if (e.Property == property)
                {
                    var bindingItem = bindingItemByElement[element];
                    object value = element.GetValue(e.Property);
                    // ConvertBack receives the element property's type as its target type.
                    object sourceValue = ConvertBack(value, e.Property.PropertyType);

                    bindingItem.SetValue(sourceValue);
                }
            }
        }


        private object Convert(object value, System.Type targetType)
        {
            if (ValueConverter != null)
            {
                return ValueConverter.Convert(value, targetType);
            }
            else
            {
                return value;
            }
        }

        private object ConvertBack(object value, System.Type targetType)
        {
            if (ValueConverter != null)
            {
                return ValueConverter.ConvertBack(value, targetType);
            }
            else
            {
                return value;
            }
        }
    }
}
