/*
 * Ordered set of triggers for one element type, owned by a single object. Each added trigger is
 * validated against that type and then stored in an OrderedDictionary keyed by the trigger itself.
 * That keeps insertion order for indexing and enumeration and rejects the same instance twice. The
 * owner can lock the collection, after which Add, Remove and Clear throw while reads keep working.
 * Lock and Unlock must receive the same owner object given to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI
{
    public sealed class TriggerCollection : IEnumerable<TriggerBase>
    {
        private readonly Type elementType;
        private readonly object obj;
        /// <summary>
        /// Key and value are the same trigger: the key serves Contains and Remove, and the position
        /// serves the indexer.
        /// </summary>
        private readonly OrderedDictionary triggers = new OrderedDictionary();
        private bool isLocked;

        public TriggerCollection(Type elementType, object obj)
        {
            if (elementType == null)
                throw new ArgumentNullException("elementType");

            if (obj == null)
                throw new ArgumentNullException("obj");

            this.elementType = elementType;
            this.obj = obj;
        }

        public void Lock(object obj)
        {
            // Locks are not counted, so locking twice throws instead of nesting.
            if (isLocked)
                throw new InvalidOperationException("already locked");

            // Only the owner passed at construction may lock or unlock; it is compared with
            // object.Equals.
            if (!object.Equals(this.obj, obj))
                throw new ArgumentException("invalid obj", "obj");

            isLocked = true;
        }

        public void Unlock(object obj)
        {
            if (!isLocked)
                throw new InvalidOperationException("already unlocked");

            if (!object.Equals(this.obj, obj))
                throw new ArgumentException("invalid obj", "obj");

            isLocked = false;
        }

        public void Add(TriggerBase trigger)
        {
            if (isLocked)
                throw new InvalidOperationException("locked");

            if (trigger == null)
                throw new ArgumentNullException("trigger");

            // Validation comes first, so a trigger that fails it is never stored.
            trigger.Validate(elementType);
            // OrderedDictionary.Add throws ArgumentException if this trigger is already present.
            triggers.Add(trigger, trigger);
        }

        public void Clear()
        {
            if (isLocked)
                throw new InvalidOperationException("locked");

            triggers.Clear();
        }

        public bool Contains(TriggerBase trigger)
        {
            return triggers.Contains(trigger);
        }

        public void Remove(TriggerBase trigger)
        {
            if (isLocked)
                throw new InvalidOperationException("locked");

            if (trigger == null)
                throw new ArgumentNullException("trigger");

            // Removing a trigger that is not present leaves the collection unchanged.
            triggers.Remove(trigger);
        }

        public TriggerBase this[int index]
        {
            get
            {
                // Position-based lookup in insertion order; an index outside 0 to Count-1 throws.
                return triggers[index] as TriggerBase;
            }
        }

        public int Count
        {
            get
            {
                return triggers.Count;
            }
        }

        IEnumerator<TriggerBase> IEnumerable<TriggerBase>.GetEnumerator()
        {
            // Triggers are yielded in insertion order.
            foreach (var obj in triggers.Values)
            {
                if (obj is TriggerBase x)
                    yield return x;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var obj in triggers.Values)
            {
                if (obj is TriggerBase x)
                    yield return x;
            }
        }
    }
}
