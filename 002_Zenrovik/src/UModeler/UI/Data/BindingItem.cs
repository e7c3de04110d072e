/*
 * One binding's connection to one element: the value at the binding's source path, read from and
 * written to the data source, with ValueChanged raised whenever the source or a step of the path
 * reports a change. A lenient item gives DBNull instead of failing when the path does not exist.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    internal sealed class BindingItem : IDisposable
    {
        private readonly DataObject dataObject;

        public BindingItem(UIElement element, UIElementProperty property, BindingBase binding, string sourcePath)
            : this(element, property, binding, sourcePath, false)
        {
        }

        public BindingItem(UIElement element, UIElementProperty property, BindingBase binding, string sourcePath, bool isLenient)
        {
            this.Element = element;
            this.Property = property;
            this.dataObject = new DataObject(element, binding.Source, binding.SourceType, sourcePath, this.InvokeValueChanged, isLenient);
        }

        public event EventHandler ValueChanged;

        public UIElement Element { get; }

        public UIElementProperty Property { get; }

        public bool IsValid => this.dataObject.IsValid;

        public object DataSource => this.dataObject.DataSource;

        public object GetValue()
        {
            return this.dataObject.Value;
        }

        public void SetValue(object value)
        {
            this.dataObject.Value = value;
        }

        public void Dispose()
        {
            this.dataObject.Dispose();
        }

        private void InvokeValueChanged()
        {
            this.ValueChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
