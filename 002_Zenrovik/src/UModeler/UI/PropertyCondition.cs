/*
 * A condition that checks one UIElementProperty against a Value. Target and TargetType choose
 * which element is observed, and the per-element checking is done by PropertyConditionItem.
 */
using System;

namespace Zenrovik.UModeler.UI
{
    public class PropertyCondition : ConditionBase
    {
        public PropertyCondition(UIElementProperty property, object value)
        {
            // Value may be null, but property may not.
            Property = property ?? throw new ArgumentNullException("property");
            Value = value;
        }

        public UIElementProperty Property { get; }
        public object Value { get; }

        private object target;

        public object Target
        {
            get
            {
                return target;
            }
            set
            {
                target = value;
            }
        }

        private PropertyTarget targetType;

        public PropertyTarget TargetType
        {
            get
            {
                return targetType;
            }
            set
            {
                targetType = value;
            }
        }

        protected override ConditionItemBase CreateItem(FrameworkElement frameworkElement)
        {
            return new PropertyConditionItem(this, frameworkElement);
        }

        /// <summary>
        /// Checks the Target/TargetType pairing first and then the element type. Either check
        /// throws, so an invalid condition is rejected before any item is created for it.
        /// </summary>
        protected override void OnValidate(Type elementType)
        {
            base.OnValidate(elementType);
            PropertyTriggerUtility.Validate(target, targetType);

            if (Property.ElementType.IsAssignableFrom(elementType) == false)
            {
                throw new ArgumentException(string.Format("condition of property '{0}' cannot be used for type '{1}'.", Property, elementType), "elementType");
            }
        }
    }
}
