/*
 * Exposes one UIElementProperty through the System.ComponentModel PropertyDescriptor model, so
 * component-model code can read, write and watch that property on UIElement instances. The type
 * and read-only information come from the wrapped property, and values pass through
 * UIElement.GetValue and SetValue. Any other component type, and every reset or serialization
 * query, throws NotSupportedException.
 */
using System;
using System.ComponentModel;

namespace Zenrovik.UModeler.UI
{
    internal class UIElementPropertyDescriptor : PropertyDescriptor
    {
        #region Private Fields

        private readonly UIElementProperty property;

        /// <summary>
        /// True only while SetValue is writing through this descriptor; InvokeValueChanged stays
        /// silent for that span.
        /// </summary>
        private bool isChanging;

        #endregion

        #region Constructors and Destructors

        public UIElementPropertyDescriptor(UIElementProperty property)
            : base(property.Name, new Attribute[0])
        {
            this.property = property;
        }

        #endregion

        #region Public Methods/Operators/Extensions

        public override string ToString()
        {
            return this.property.Name;
        }

        /// <summary>
        /// Raises ValueChanged for the component unless the change comes from this descriptor's own
        /// SetValue, so a write made here is not reported to listeners a second time.
        /// </summary>
        public void InvokeValueChanged(object component)
        {
            if (!this.isChanging)
            {
                this.OnValueChanged(component, new PropertyChangedEventArgs(this.Name));
            }
        }

        #endregion

        #region Public Property/Indexer

        public override Type ComponentType
        {
            get
            {
                return this.property.OwnerType;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return this.property.IsReadOnly;
            }
        }

        public override Type PropertyType
        {
            get
            {
                return this.property.PropertyType;
            }
        }

        /// <summary>
        /// Tells component-model code that ValueChanged handlers added to this descriptor will be
        /// raised, through InvokeValueChanged.
        /// </summary>
        public override bool SupportsChangeEvents
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Public Overrides

        public override bool CanResetValue(object component)
        {
            throw new NotSupportedException();
        }

        public override object GetValue(object component)
        {
            if (component is UIElement uiElement)
            {
                return uiElement.GetValue(this.property);
            }

            throw new NotSupportedException();
        }

        public override void ResetValue(object component)
        {
            throw new NotSupportedException();
        }

        public override void SetValue(object component, object value)
        {
            if (component is UIElement uiElement)
            {
                this.isChanging = true;
                try
                {
                    uiElement.SetValue(this.property, value);
                }
                finally
                {
                    this.isChanging = false;
                }

                this.OnValueChanged(component, new PropertyChangedEventArgs(this.Name));
                return;
            }

            throw new NotSupportedException();
        }

        public override bool ShouldSerializeValue(object component)
        {
            throw new NotSupportedException();
        }

        #endregion
    }
}
