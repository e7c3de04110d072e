/*
 * Tracks whether every condition of one multi-trigger currently holds for a single framework
 * element. It recomputes that state into IsEqual whenever any of its condition items raises
 * Changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
    internal class MultiTriggerItem : TriggerItemBase
    {
        private readonly MultiTrigger trigger;
        private readonly FrameworkElement frameworkElement;
        private readonly List<ConditionItemBase> conditionList = new List<ConditionItemBase>();

        public ConditionCollection Conditions { get; }

        public MultiTriggerItem(MultiTrigger trigger, FrameworkElement frameworkElement) : base(frameworkElement)
        {
            this.trigger = trigger;
            this.frameworkElement = frameworkElement;

            // The condition items are built for this element and IsEqual is seeded before
            // subscribing, so the initial state is set without waiting for a change event.
            conditionList = trigger.Conditions.ToList(frameworkElement);
            IsEqual = Compare();

            foreach (ConditionItemBase conditionItem in conditionList)
            {
                conditionItem.Changed += ConditionItem_Changed;
            }
        }

        /// <summary>
        /// Detaches from every condition item so they stop calling back into this item after
        /// disposal.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (ConditionItemBase conditionItem in conditionList)
            {
                conditionItem.Changed -= ConditionItem_Changed;
            }

            base.OnDispose();
        }

        private void ConditionItem_Changed(object sender, EventArgs e)
        {
            if (sender is ConditionItemBase)
            {
                Refresh();
            }
        }

        internal void Refresh()
        {
            bool oldState = IsEqual;
            bool newState = Compare();
            IsEqual = newState;
        }

        /// <summary>
        /// Logical AND over the conditions: stops at the first mismatch, and an empty list counts
        /// as all matched (true).
        /// </summary>
        private bool Compare()
        {
            foreach (ConditionItemBase conditionItem in conditionList)
            {
                if (!conditionItem.IsEqual)
                {
                    return false;
                }
            }

            return true;
        }
    }
}
