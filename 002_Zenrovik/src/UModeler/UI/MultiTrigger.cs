/*
 * Gives each attached element its own MultiTriggerItem and checks every condition in Conditions
 * against the element type after the base checks.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI
{
    public sealed class MultiTrigger : TriggerBase
    {
        private readonly Dictionary<FrameworkElement, List<ConditionItemBase>> conditionsByElement = new Dictionary<FrameworkElement, List<ConditionItemBase>>();
        private readonly Dictionary<FrameworkElement, bool> equalsByElement = new Dictionary<FrameworkElement, bool>();

        public MultiTrigger()
        {
            // The collection is given this trigger as its owner.
            this.Conditions = new ConditionCollection(this);
        }

        public ConditionCollection Conditions { get; }

        protected override TriggerItemBase OnAttach(FrameworkElement frameworkElement)
        {
            return new MultiTriggerItem(this, frameworkElement);
        }

        /// <summary>
        /// Detaching does no extra work here.
        /// </summary>
        protected override void OnDetach(FrameworkElement frameworkElement, TriggerItemBase triggerItem)
        {
        }

        protected override void OnValidate(Type elementType)
        {
            base.OnValidate(elementType);

            // Each item is cast to ConditionBase by the foreach, so an item of any other type
            // throws InvalidCastException.
            foreach (ConditionBase condition in this.Conditions)
            {
                condition.Validate(elementType);
            }
        }
    }

}
