/*
 * Keeps the adorners of one framework element and ties each adorner's VisualParent to that
 * element. Every path that inserts an item sets its VisualParent to the owner, and every path that
 * removes one sets it to null. Assigning FrameworkElement moves all current items from the old
 * owner to the new one. Change notifications from the inner list are re-raised with this
 * collection as the sender.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace Zenrovik.UModeler.UI
{
    public sealed class AdornerCollection : IEnumerable<Adorner>, IList<Adorner>, ICollection<Adorner>, INotifyCollectionChanged
    {
        /// <summary>
        /// Owner element; it is null until the FrameworkElement property is set, so items added
        /// before then get a null VisualParent and receive the owner when it is assigned.
        /// </summary>
        FrameworkElement frameworkElement;
        private readonly ObservableCollection<Adorner> itemList = new ObservableCollection<Adorner>();

        public AdornerCollection()
        {
            // The inner list raises this event inside Add, Insert and Remove, before VisualParent
            // is updated on the following line, so handlers still see the adorner's previous
            // parent.
            this.itemList.CollectionChanged += new NotifyCollectionChangedEventHandler((s, e) =>
            {
                if (this.CollectionChanged != null)
                {
                    this.CollectionChanged(this, e);
                }
            });
        }

        public void Add(Adorner item)
        {
            this.itemList.Add(item);
            item.VisualParent = this.frameworkElement;
        }

        public void Add(IEnumerable<Adorner> items)
        {
            foreach (var item in items)
            {
                this.itemList.Add(item);
                item.VisualParent = this.frameworkElement;
            }
        }

        public void AddMany(params Adorner[] items)
        {
            foreach (var item in items)
            {
                this.itemList.Add(item);
                item.VisualParent = this.frameworkElement;
            }
        }

        public void Clear()
        {
            // Items are copied first because the list is empty after Clear, and their parents must
            // still be reset.
            var items = this.itemList.ToArray();
            this.itemList.Clear();
            foreach (var item in items)
            {
                item.VisualParent = null;
            }
        }

        public bool Contains(Adorner item)
        {
            return this.itemList.Contains(item);
        }

        public int IndexOf(Adorner item)
        {
            return this.itemList.IndexOf(item);
        }

        public void Insert(int index, Adorner item)
        {
            this.itemList.Insert(index, item);
            item.VisualParent = this.frameworkElement;
        }

        /// <summary>
        /// An item that is not in the list is left untouched, and false is returned.
        /// </summary>
        public bool Remove(Adorner item)
        {
            if (this.itemList.Remove(item))
            {
                item.VisualParent = null;
                return true;
            }
            return false;
        }

        /// <summary>
        /// The item is read before removal so its parent can be cleared; a bad index throws before
        /// anything changes.
        /// </summary>
        public void RemoveAt(int index)
        {
            var item = this.itemList[index];
            this.itemList.RemoveAt(index);
            item.VisualParent = null;
        }

        public Adorner this[int index]
        {
            get { return this.itemList[index]; }
            // Replacing an item in place is not supported; remove it and insert the new one
            // instead.
            set
            {
                throw new System.NotSupportedException();
            }
        }

        public int Count
        {
            get { return this.itemList.Count; }
        }

        IEnumerator<Adorner> IEnumerable<Adorner>.GetEnumerator()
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

        /// <summary>
        /// Shared zero-length array; one instance serves every caller.
        /// </summary>
        internal static Adorner[] Empty { get; } = new Adorner[0];

        public event NotifyCollectionChangedEventHandler CollectionChanged;

        void ICollection<Adorner>.CopyTo(Adorner[] array, int arrayIndex)
        {
            throw new System.NotSupportedException();
        }

        bool ICollection<Adorner>.IsReadOnly
        {
            get { return false; }
        }

        internal FrameworkElement FrameworkElement
        {
            get { return this.frameworkElement; }
            // Detaches all items from the old owner before attaching them to the new one; setting
            // null leaves every item with no parent.
            set
            {
                if (this.frameworkElement != null)
                {
                    foreach (var item in this.itemList)
                    {
                        item.VisualParent = null;
                    }
                }
                this.frameworkElement = value;
                if (this.frameworkElement != null)
                {
                    foreach (var item in this.itemList)
                    {
                        item.VisualParent = this.frameworkElement;
                    }
                }
            }
        }
    }
}
