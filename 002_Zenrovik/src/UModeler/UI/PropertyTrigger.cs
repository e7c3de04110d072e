/*
 * Trigger configuration that becomes active when a property on an element equals a given value.
 * The constructor checks the value against the property through PropertyTriggerUtility and rejects
 * a null property. Target and TargetType choose which element is watched and are checked together
 * when the trigger is validated. Attaching creates a PropertyTriggerItem for each element.
 */
using System;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    public sealed class PropertyTrigger : TriggerBase
    {
        private object target;
        private PropertyTarget targetType;

        public PropertyTrigger(UIElementProperty property, object value)
        {
            // The value is checked before it is stored, so an incompatible value fails at
            // construction.
            PropertyTriggerUtility.ValidateValue(property, value, this);

            Property = property ?? throw new ArgumentNullException("property");
            Value = value;
        }

        public UIElementProperty Property
        {
            get;
        }

        public object Value
        {
            get;
        }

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

        protected override TriggerItemBase OnAttach(FrameworkElement frameworkElement)
        {
            return new PropertyTriggerItem(this, frameworkElement);
        }

        protected override void OnDetach(FrameworkElement frameworkElement, TriggerItemBase triggerItem)
        {
            // nop
        }

        /// <summary>
        /// Runs the base type check first, then verifies that the Target and TargetType combination
        /// is acceptable.
        /// </summary>
        protected override void OnValidate(Type elementType)
        {
            base.OnValidate(elementType);
            PropertyTriggerUtility.Validate(target, targetType);
        }
    }
}
