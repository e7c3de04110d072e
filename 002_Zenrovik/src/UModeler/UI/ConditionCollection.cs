/*
 * Holds the conditions of one MultiTrigger in insertion order and reports additions and removals
 * through CollectionChanged. A condition's Trigger property marks ownership: Add sets it to the
 * owning trigger and Remove clears it, so a condition belongs to at most one collection at a time.
 * ToList turns the conditions into per-element items for a given FrameworkElement.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Represents a collection of conditions affect to a <see cref="MultiTrigger" />.
    /// </summary>
    public class ConditionCollection : IEnumerable<ConditionBase>, INotifyCollectionChanged
    {
        /// <summary>
        /// The owning trigger, assigned to each added condition's Trigger.
        /// </summary>
        private readonly MultiTrigger trigger;
        private readonly List<ConditionBase> conditionList = new List<ConditionBase>();

        internal ConditionCollection(MultiTrigger trigger)
        {
            this.trigger = trigger;
        }

        /// <summary>
        /// Adds the specified condition to this collection.
        /// </summary>
        /// <exception cref="ArgumentNullException">
        /// If <paramref name="condition"/> is <c>null</c>.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// If <paramref name="condition"/> was already included in this collection.
        /// </exception>
        public void Add(ConditionBase condition)
        {
            if (condition == null)
            {
                throw new ArgumentNullException("condition");
            }
            // Any non-null Trigger is rejected, so a condition held by another trigger's
            // collection cannot be added here until it is removed there.
            if (condition.Trigger != null)
            {
                throw new ArgumentException("It is already included in the collection.", "condition");
            }
            // Ownership is set before the list changes and the event fires, so handlers see the
            // condition already bound.
            condition.Trigger = trigger;
            conditionList.Add(condition);
            CollectionChanged?.Invoke(this,
                new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add, new ConditionBase[] { condition }));
        }

        /// <summary>
        /// Creates <see cref="PropertyCondition" /> with the specified properties and value, adds it to this collection, and return it.
        /// </summary>
        /// <param name="property">A <see cref="UIElementProperty" /> to affect.</param>
        /// <param name="value">A value to be referenced as a trigger condition.</param>
        /// <returns>Created property condition.</returns>
        public PropertyCondition Add(UIElementProperty property, object value)
        {
            // Wraps the property and value in a new PropertyCondition and goes through the same
            // checks as the other Add.
            var condition = new PropertyCondition(property, value);
            Add(condition);
            return condition;
        }

        /// <summary>
        /// Determines whether a condition is in this collection.
        /// </summary>
        public bool Contains(ConditionBase condition)
        {
            return conditionList.Contains(condition);
        }

        /// <summary>
        /// Removes the specified condition from this collection.
        /// </summary>
        public bool Remove(ConditionBase condition)
        {
            if (conditionList.Contains(condition))
            {
                // Clearing Trigger lets the condition be added to a collection again later.
                condition.Trigger = null;
                conditionList.Remove(condition);
                CollectionChanged?.Invoke(this,
                    new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                    new ConditionBase[] { condition }));
                return true;
            }
            // Conditions not in this collection, including null, return false without raising an
            // event.
            return false;
        }


        /// <summary>
        /// Gets a condition in this collection at the specified index.
        /// </summary>
        /// <param name="index">Zero-based index of the condition to get.</param>
        public ConditionBase this[int index]
        {
            // Throws ArgumentOutOfRangeException outside 0 to Count-1, as List<T> does.
            get { return conditionList[index]; }
        }

        /// <summary>
        /// Gets count of collecitons that this collecion contains.
        /// </summary>
        public int Count
        {
            get { return conditionList.Count; }
        }


        /// <summary>
        /// Occurs when add or remove condition to this collection.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;


        /// <summary>
        /// Builds a fresh list on each call, with one item per condition in insertion order, each
        /// created for the given element.
        /// </summary>
        internal List<ConditionItemBase> ToList(FrameworkElement frameworkElement)
        {
            var list = new List<ConditionItemBase>(conditionList.Count);
            foreach (var condition in conditionList)
            {
                var item = condition.CreateItemInternal(frameworkElement);
                list.Add(item);
            }

            return list;
        }

        /// <summary>
        /// Enumerates the live list, so adding or removing conditions during enumeration makes
        /// List&lt;T&gt; throw InvalidOperationException.
        /// </summary>
        IEnumerator<ConditionBase> IEnumerable<ConditionBase>.GetEnumerator()
        {
            foreach (var condition in conditionList)
            {
                if (condition == null)
                {
                    continue;
                }
                yield return condition;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var condition in conditionList)
            {
                if (condition == null)
                {
                    continue;
                }
                yield return condition;
            }
        }
    }
}
