/*
 * Tracks whether one property of a target element equals a trigger's value and reports the answer
 * through IsEqual. A Self target is attached at once and kept for the item's whole life. Any other
 * target is resolved when the owning element loads and released when it unloads, and the
 * PropertyChanged subscription follows the attachment. OnDispose undoes whichever subscriptions
 * the constructor and Attach made.
 */
using System;
using TriggerTargetType = Zenrovik.UModeler.UI.PropertyTarget;

namespace Zenrovik.UModeler.UI {
    internal class PropertyTriggerItem : TriggerItemBase {
        private readonly PropertyTrigger trigger;
        private readonly FrameworkElement frameworkElement;

        private FrameworkElement targetElement;

        public PropertyTriggerItem(PropertyTrigger trigger, FrameworkElement frameworkElement) : base(frameworkElement) {
            this.trigger = trigger;
            this.frameworkElement = frameworkElement;

            if (this.trigger.TargetType == TriggerTargetType.Self) {
                Attach(frameworkElement);
                return;
            }

            this.frameworkElement.Loaded += FrameworkElement_Loaded;
            this.frameworkElement.Unloaded += FrameworkElement_Unloaded;
        }

        protected override void OnDispose() {
            if (trigger.TargetType != TriggerTargetType.Self) {
                frameworkElement.Loaded -= FrameworkElement_Loaded;
                frameworkElement.Unloaded -= FrameworkElement_Unloaded;
            }

            if (targetElement != null) {
                targetElement.PropertyChanged -= TargetElement_PropertyChanged;
                targetElement = null;
            }

            base.OnDispose();
        }

        /// <summary>
        /// Only one target is allowed at a time, so a second Loaded without an Unloaded between
        /// them throws here. The property is checked against the target's runtime type before
        /// anything is stored. IsEqual is set from the current value, so it is correct before any
        /// change arrives.
        /// </summary>
        private void Attach(FrameworkElement targetElement) {
            if (this.targetElement != null) {
                throw new InvalidOperationException();
            }

            if (targetElement == null) {
                throw new ArgumentNullException("targetElement");
            }

            PropertyTriggerUtility.ValidateType(trigger.Property, targetElement.GetType(), this);

            this.targetElement = targetElement;

            IsEqual = Equals(this.targetElement.GetValue(trigger.Property), trigger.Value);

            this.targetElement.PropertyChanged += TargetElement_PropertyChanged;
        }

        private void Detach(FrameworkElement targetElement) {
            if (this.targetElement == null) {
                throw new InvalidOperationException();
            }

            if (targetElement == null) {
                throw new ArgumentNullException("targetElement");
            }

            if (targetElement != this.targetElement) {
                throw new ArgumentException();
            }

            this.targetElement.PropertyChanged -= TargetElement_PropertyChanged;
            this.targetElement = null;
        }

        private void FrameworkElement_Loaded(object sender, UIElementEventArgs args) {
            var element = PropertyTriggerUtility.GetTargetElement(frameworkElement, trigger.Target, trigger.TargetType);

            Attach(element);
        }

        private void FrameworkElement_Unloaded(object sender, UIElementEventArgs args) {
            Detach(targetElement);
        }

        /// <summary>
        /// Changes to other properties are ignored. object.Equals compares the new value with the
        /// trigger's value, so boxed values with equal content match.
        /// </summary>
        private void TargetElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e) {
            if (e.Property == trigger.Property) {
                IsEqual = Equals(e.NewValue, trigger.Value);
            }
        }
    }
}
