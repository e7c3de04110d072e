/*
 * Keeps an ordered list of GridElement entries by wrapping an ObservableCollection and forwarding
 * every list operation to it. Add overloads build a GridElement from a float, a GridLength, a
 * GridLengthType or a type-and-value pair. Every change to the inner list is raised again from
 * this collection's own CollectionChanged event, with this object as the sender, so listeners
 * never see the inner list.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI.Controls
{
    public sealed class GridElementCollection : IEnumerable<GridElement>, IList<GridElement>, INotifyCollectionChanged
    {
        /// <summary>
        /// Holds all items and is the only state; every member reads or writes through it.
        /// </summary>
        private readonly ObservableCollection<GridElement> itemList = new ObservableCollection<GridElement>();
        public GridElementCollection()
        {
            // Raises the inner event again with this as sender; the null-conditional call means
            // changes made while nobody is subscribed go unreported.
            itemList.CollectionChanged +=
                (s, e) => CollectionChanged?.Invoke(this, e);
        }
        public void Add(float length)
        {
            itemList.Add(new GridElement(length));
        }
        public void Add(GridElement item)
        {
            itemList.Add(item);
        }
        public void Add(GridLength length)
        {
            // Uses the parameterless GridElement constructor and then sets Length, unlike the
            // other overloads, which pass their values to a constructor.
            itemList.Add(new GridElement { Length = length });
        }
        public void Add(GridLengthType lengthType)
        {
            itemList.Add(new GridElement(lengthType));
        }
        public void Add((GridLengthType, float) length)
        {
            itemList.Add(new GridElement(length.Item1, length.Item2));
        }
        public void Clear()
        {
            itemList.Clear();
        }
        public bool Contains(GridElement item)
        {
            return itemList.Contains(item);
        }
        public int IndexOf(GridElement item)
        {
            return itemList.IndexOf(item);
        }
        public void Insert(int index, GridElement item)
        {
            itemList.Insert(index, item);
        }
        public bool Remove(GridElement item)
        {
            return itemList.Remove(item);
        }
        public void RemoveAt(int index)
        {
            itemList.RemoveAt(index);
        }
        public GridElement this[int index]
        {
            get
            {
                return itemList[index];
            }
            set
            {
                itemList[index] = value;
            }
        }
        public int Count
        {
            get { return itemList.Count; }
        }
        public event NotifyCollectionChangedEventHandler CollectionChanged;
        void System.Collections.Generic.ICollection<GridElement>.CopyTo(GridElement[] array, int arrayIndex)
        {
            itemList.CopyTo(array, arrayIndex);
        }
        bool System.Collections.Generic.ICollection<GridElement>.IsReadOnly
        {
            get { return false; }
        }
        /// <summary>
        /// Both enumerators walk the inner list lazily, so changing the collection inside a foreach
        /// fails the same way ObservableCollection enumeration does.
        /// </summary>
        IEnumerator<GridElement> IEnumerable<GridElement>.GetEnumerator()
        {
            foreach (var item in itemList)
            {
                yield return item;
            }
        }
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var item in itemList)
            {
                yield return item;
            }
        }
    }
}
