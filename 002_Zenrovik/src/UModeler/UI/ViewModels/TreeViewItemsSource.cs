/*
 * Tree item source that keeps a lookup from each item's Owner to the item, maintained by the add
 * and remove hooks of HierarchyCollection. An instance built from a key counts as managed and
 * refuses Dispose. One built from a root item can be disposed, which clears the lookup once.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.ViewModels
{
    public abstract class TreeViewItemsSource<T> : HierarchyCollection<T> where T : TreeViewItemViewModel, IDisposable
    {
        private readonly object key;
        private bool isDisposed;
        /// <summary>
        /// One entry per Owner; adding a second item with the same Owner throws from
        /// Dictionary.Add.
        /// </summary>
        private readonly Dictionary<object, T> itemByObj = new Dictionary<object, T>();

        protected TreeViewItemsSource(object key)
            : base(key)
        {
            this.key = key;
        }

        public TreeViewItemsSource(T treeViewItemViewModel)
            : base(treeViewItemViewModel)
        {
        }

        /// <summary>
        /// Throws for key-built instances such as TreeViewItemsSource.Empty; on a disposable
        /// instance a second call does nothing.
        /// </summary>
        public void Dispose()
        {
            if (this.key != null)
            {
                throw new InvalidOperationException("Managed object cannot be disposed.");
            }

            if (this.isDisposed == true) { return; }
            this.itemByObj.Clear();
            this.isDisposed = true;
        }

        public bool ContainsItem(object item)
        {
            return this.itemByObj.ContainsKey(item);
        }

        /// <summary>
        /// Throws KeyNotFoundException for an object that has no item, so check ContainsItem first.
        /// </summary>
        public T this[object item]
        {
            get
            {
                return this.itemByObj[item];
            }
        }

        protected override void OnItemAdded(T hierarchy)
        {
            // Base must be called at the beginning.
            base.OnItemAdded(hierarchy);

            this.itemByObj.Add(hierarchy.Owner, hierarchy);
        }

        protected override void OnItemRemoved(T hierarchy)
        {
            // Base must be called at the beginning.
            base.OnItemRemoved(hierarchy);

            this.itemByObj.Remove(hierarchy.Owner);
        }
    }

    public sealed class TreeViewItemsSource : TreeViewItemsSource<TreeViewItemViewModel>
    {
        public TreeViewItemsSource(TreeViewItemViewModel treeViewItemViewModel)
            : base(treeViewItemViewModel)
        {
        }

        /// <summary>
        /// With exceptRoot true, the root item is hidden through HideRoot after the base
        /// constructor has run.
        /// </summary>
        public TreeViewItemsSource(TreeViewItemViewModel treeViewItemViewModel, bool exceptRoot)
            : base(treeViewItemViewModel)
        {
            if (exceptRoot == true)
            {
                this.HideRoot();
            }
        }

        private TreeViewItemsSource(object key)
            : base(key)
        {
        }

        /// <summary>
        /// Shared instance built on a fresh object key, so it can never be disposed.
        /// </summary>
        public static TreeViewItemsSource Empty { get; } = new TreeViewItemsSource(new object());
    }
}
