/*
 * An observable list of input actions that forwards every change from its inner
 * ObservableCollection as its own CollectionChanged event, with itself as sender. Bulk add and
 * insert helpers add items one at a time, so listeners get one event per item. Replacing an item
 * by index is not supported.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;

    public sealed class InputActionCollection : IEnumerable<InputAction>, IList<InputAction>, INotifyCollectionChanged
    {
        /// <summary>
        /// The backing store. All members delegate to it, so it alone defines ordering, duplicates
        /// and index errors.
        /// </summary>
        private readonly ObservableCollection<InputAction> itemList = new ObservableCollection<InputAction>();

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        public InputActionCollection()
        {
            // Re-raises each inner change with this collection as sender, so subscribers never see
            // the inner list.
            this.itemList.CollectionChanged += (Object s, NotifyCollectionChangedEventArgs e) => this.CollectionChanged?.Invoke(this, e);
        }

        public void Add(InputAction item)
        {
            this.itemList.Add(item);
        }

        /// <summary>
        /// Raises one Add notification per item. A null sequence throws NullReferenceException when
        /// foreach starts.
        /// </summary>
        public void Add(IEnumerable<InputAction> items)
        {
            foreach (var item in items)
            {
                this.itemList.Add(item);
            }
        }

        /// <summary>
        /// Same as Add with a sequence, but takes a params array, so it can be called with the
        /// items written out.
        /// </summary>
        public void AddMany(params InputAction[] items)
        {
            foreach (var item in items)
            {
                this.itemList.Add(item);
            }
        }

        public void Clear()
        {
            this.itemList.Clear();
        }

        public Boolean Contains(InputAction item)
        {
            return this.itemList.Contains(item);
        }

        public Int32 IndexOf(InputAction item)
        {
            return this.itemList.IndexOf(item);
        }

        public void Insert(Int32 index, InputAction item)
        {
            this.itemList.Insert(index, item);
        }

        /// <summary>
        /// Each item goes to index + i, which keeps the given order: inserting [a, b] at 2 puts a
        /// at 2 and b at 3.
        /// </summary>
        public void InsertMany(Int32 index, params InputAction[] items)
        {
            for (var i = 0; i < items.Length; i++)
            {
                this.itemList.Insert(index + i, items[i]);
            }
        }

        public Boolean Remove(InputAction item)
        {
            return this.itemList.Remove(item);
        }

        public void RemoveAt(Int32 index)
        {
            this.itemList.RemoveAt(index);
        }

        void ICollection<InputAction>.CopyTo(InputAction[] array, Int32 arrayIndex)
        {
            this.itemList.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// Iterates the inner list lazily, so changing the collection during enumeration throws as
        /// ObservableCollection does.
        /// </summary>
        IEnumerator<InputAction> IEnumerable<InputAction>.GetEnumerator()
        {
            foreach (var item in this.itemList)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this.itemList)
            {
                yield return item;
            }
        }

        public InputAction this[Int32 index]
        {
            get => this.itemList[index];
            // To replace an item, remove it and insert the new one at the same index.
            set => throw new NotSupportedException();
        }

        public Int32 Count => this.itemList.Count;

        /// <summary>
        /// Reported as writable even though the indexer setter throws.
        /// </summary>
        Boolean ICollection<InputAction>.IsReadOnly => false;
    }
}
