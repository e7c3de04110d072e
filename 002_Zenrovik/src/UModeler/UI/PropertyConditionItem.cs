/*
 * Evaluates one PropertyCondition for a framework element and keeps the inherited IsEqual flag
 * current. When the condition targets the element itself, it attaches at once. Otherwise it waits
 * for the element's Loaded event to resolve the target through PropertyTriggerUtility, and
 * detaches again on Unloaded. While attached, it listens to the target's PropertyChanged and
 * recomputes the result whenever the watched property changes, with Inverse flipping the
 * comparison.
 */
namespace Zenrovik.UModeler.UI
{
    internal class PropertyConditionItem : ConditionItemBase
    {
        private readonly MultiTrigger trigger;
        private readonly PropertyCondition condition;
        private readonly FrameworkElement frameworkElement;
        private FrameworkElement targetElement;

        public PropertyConditionItem(PropertyCondition condition, FrameworkElement frameworkElement)
            : base(frameworkElement)
        {
            this.condition = condition;
            this.frameworkElement = frameworkElement;

            // Self needs no lookup, so the element is the target for the item's whole life. Other
            // target kinds can only be resolved once the element is loaded.
            if (this.condition.TargetType == PropertyTarget.Self)
            {
                Attach(frameworkElement);
            }
            else
            {
                this.frameworkElement.Loaded += FrameworkElement_Loaded;
                this.frameworkElement.Unloaded += FrameworkElement_Unloaded;
            }
        }

        protected override void OnDispose()
        {
            // Mirrors the constructor: the Loaded and Unloaded handlers were subscribed only for
            // non-Self targets.
            if (condition.TargetType != PropertyTarget.Self)
            {
                frameworkElement.Loaded -= FrameworkElement_Loaded;
                frameworkElement.Unloaded -= FrameworkElement_Unloaded;
            }

            if (targetElement != null)
            {
                targetElement.PropertyChanged -= TargetElement_PropertyChanged;
                targetElement = null;
            }

            base.OnDispose();
        }

        private void Attach(FrameworkElement targetElement)
        {
            // Only one target is allowed at a time, so a second Loaded without an Unloaded in
            // between throws here.
            if (this.targetElement != null)
                throw new System.InvalidOperationException();

            if (targetElement == null)
                throw new System.ArgumentNullException(nameof(targetElement));

            // The type check runs before anything is stored, so a rejected target leaves the item
            // unattached.
            PropertyTriggerUtility.ValidateType(condition.Property, targetElement.GetType(), this);
            this.targetElement = targetElement;

            // IsEqual is set from the current value before subscribing, so the result is right
            // even if the property never changes afterwards.
            IsEqual = TestValue();

            this.targetElement.PropertyChanged += TargetElement_PropertyChanged;
        }

        private void Detach(FrameworkElement targetElement)
        {
            if (this.targetElement == null)
                throw new System.InvalidOperationException();

            if (targetElement == null)
                throw new System.ArgumentNullException(nameof(targetElement));

            // Detach accepts only the element that is currently attached.
            if (targetElement != this.targetElement)
                throw new System.ArgumentException();

            this.targetElement.PropertyChanged -= TargetElement_PropertyChanged;
            this.targetElement = null;
        }

        private void FrameworkElement_Loaded(object sender, UIElementEventArgs args)
        {
            var targetElement = PropertyTriggerUtility.GetTargetElement(frameworkElement, condition.Target, condition.TargetType);
            Attach(targetElement);
        }

        private void FrameworkElement_Unloaded(object sender, UIElementEventArgs args)
        {
            // Passes the stored target, which always satisfies Detach's identity check while
            // attached. If nothing is attached, Detach throws.
            Detach(targetElement);
        }

        /// <summary>
        /// For example, with condition Value true and the property currently false, equalsValue is
        /// false. The result is then false, or true when Inverse is set.
        /// </summary>
        private bool TestValue()
        {
            bool equalsValue = object.Equals(targetElement.GetValue(condition.Property), condition.Value);

            if (!condition.Inverse)
            {
                return equalsValue;
            }
            else
            {
                return !equalsValue;
            }
        }

        private void TargetElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
        {
            // Changes to any other property are ignored, so unrelated updates do not re-evaluate
            // the condition.
            if (e.Property == condition.Property)
            {
                IsEqual = TestValue();
            }
        }
    }
}
