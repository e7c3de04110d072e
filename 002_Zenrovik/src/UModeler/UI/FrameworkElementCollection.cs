/*
 * Wraps an ObservableCollection of framework elements behind IList and re-raises its change
 * notifications with this wrapper as the sender. Every mutation goes to the inner collection, so
 * listeners get one event per added, removed, moved or replaced item. Bulk adds raise one Add
 * event per item rather than a single batched event.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Data;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
    public sealed class FrameworkElementCollection :IEnumerable<FrameworkElement>, IList<FrameworkElement>, INotifyCollectionChanged
    {
        /// <summary>
        /// The field is private and never handed out, so every change passes through the methods
        /// below and reaches CollectionChanged.
        /// </summary>
        readonly ObservableCollection<FrameworkElement> itemList = new ObservableCollection<FrameworkElement>();

        public FrameworkElementCollection()
        {
            // The event args pass through unchanged, but the sender becomes this wrapper, so
            // handlers never see the inner list.
            itemList.CollectionChanged += (s, e) => CollectionChanged?.Invoke(this, e);
        }

        public void Add(FrameworkElement item)
        {
            itemList.Add(item);
        }

        public void Add(IEnumerable<FrameworkElement> items)
        {
            foreach (FrameworkElement item in items)
            {
                itemList.Add(item);
            }
        }

        public void AddMany(params FrameworkElement[] items)
        {
            foreach (FrameworkElement item in items)
            {
                itemList.Add(item);
            }
        }

        /// <summary>
        /// Clear raises a Reset event first, then one Add event follows per item. Listeners can
        /// therefore observe the empty state in between.
        /// </summary>
        public void Reset(IEnumerable<FrameworkElement> items)
        {
            Clear();
            Add(items);
        }

        public void Clear()
        {
            itemList.Clear();
        }

        public bool Contains(FrameworkElement item)
        {
            return itemList.Contains(item);
        }

        public int IndexOf(FrameworkElement item)
        {
            return itemList.IndexOf(item);
        }

        public void Insert(int index, FrameworkElement item)
        {
            itemList.Insert(index, item);
        }

        public bool Remove(FrameworkElement item)
        {
            return itemList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            itemList.RemoveAt(index);
        }

        /// <summary>
        /// Raises a Move event. Both indexes must be in range, or the inner collection throws.
        /// </summary>
        public void Move(int oldIndex, int newIndex)
        {
            itemList.Move(oldIndex, newIndex);
        }

        public FrameworkElement this[int index]
        {
            get => itemList[index];
            set => itemList[index] = value;
        }

        void ICollection<FrameworkElement>.CopyTo(FrameworkElement[] array, int arrayIndex)
        {
            itemList.CopyTo(array, arrayIndex);
        }

        public int Count => itemList.Count;

        bool ICollection<FrameworkElement>.IsReadOnly => false;

        public event NotifyCollectionChangedEventHandler? CollectionChanged;

        /// <summary>
        /// The iterator is lazy and walks the inner list. Changing the collection mid-enumeration
        /// makes the inner enumerator throw.
        /// </summary>
        IEnumerator<FrameworkElement> IEnumerable<FrameworkElement>.GetEnumerator()
        {
            foreach (FrameworkElement item in itemList)
            {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (FrameworkElement item in itemList)
            {
                yield return item;
            }
        }
    }
}
