/*
 * Holds the sizes of grid tracks as GridLength values in an ObservableCollection and exposes list
 * operations over it. Changes are re-raised as this collection's CollectionChanged, so listeners
 * bound to it see every add, remove, replace and clear.
 */
namespace Zenrovik.UModeler.UI.Controls {
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
	using System.Collections.Specialized;

    public sealed class GridLengthCollection : IEnumerable<GridLength>, IList<GridLength>, INotifyCollectionChanged {
		public event NotifyCollectionChangedEventHandler CollectionChanged;

        private readonly ObservableCollection<GridLength> itemList = new ObservableCollection<GridLength>();

        public GridLengthCollection()
        {
            // The inner collection's notifications are forwarded with this collection as sender
            // but with the original event arguments.
            this.itemList.CollectionChanged += (s, e) => {
                this.CollectionChanged?.Invoke(this, e);
            };
		}

        /// <summary>
        /// A bare number always means a pixel length.
        /// </summary>
        public void Add(float length)
        {
            this.itemList.Add(new GridLength { Value = length, Type = GridLengthType.Pixel });
        }

        public void Add(GridLength item)
        {
            this.itemList.Add(item);
        }

        /// <summary>
        /// Only Type is set, so Value keeps GridLength's default.
        /// </summary>
        public void Add(GridLengthType type)
        {
            this.itemList.Add(new GridLength { Type = type });
        }

        /// <summary>
        /// Adds one item per type, so listeners get one Add notification per entry, not one batch.
        /// </summary>
        public void AddMany(params GridLengthType[] types)
        {
            foreach (var type in types) {
                this.itemList.Add(new GridLength { Type = type });
            }
        }


        public void Clear()
        {
            this.itemList.Clear();
        }

        /// <summary>
        /// Contains, IndexOf and Remove match items with GridLength's default equality.
        /// </summary>
        public bool Contains(GridLength item)
        {
            return this.itemList.Contains(item);
        }

        public int IndexOf(GridLength item)
        {
            return this.itemList.IndexOf(item);
        }

        public void Insert(int index, GridLength item)
        {
            this.itemList.Insert(index, item);
        }

        public bool Remove(GridLength item)
        {
            return this.itemList.Remove(item);
        }

        public void RemoveAt(int index)
        {
            this.itemList.RemoveAt(index);
        }

        public GridLength this[int index] {
            get { return this.itemList[index]; }
            set { this.itemList[index] = value; }
        }
        public int Count { get { return this.itemList.Count; } }


        #region IList<T> Member

        void ICollection<GridLength>.CopyTo(GridLength[] array, int arrayIndex)
        {
            this.itemList.CopyTo(array, arrayIndex);
        }

        bool ICollection<GridLength>.IsReadOnly {
            get {
                return false;
            }
        }

        /// <summary>
        /// Both enumerators walk the inner collection, so changing the collection during
        /// enumeration fails as it does for ObservableCollection.
        /// </summary>
        IEnumerator<GridLength> IEnumerable<GridLength>.GetEnumerator()
        {
            foreach (var item in this.itemList) {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this.itemList) {
                yield return item;
            }
        }
        #endregion
    }
}
