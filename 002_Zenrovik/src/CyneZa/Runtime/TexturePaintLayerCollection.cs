using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Collections.Specialized;
namespace Zenrovik.CyneZa.Runtime
{

    public sealed class TexturePaintLayerCollection : ReadOnlyObservableCollection<TexturePaintLayer>
    {
        private readonly TexturePaintLayer parent;
        private readonly ObservableCollection<TexturePaintLayer> items;

        #region Events

        /// <summary>
        /// Notifies listeners of dynamic changes, such as when items get added and removed
        /// or the whole list is inherently changed.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => base.CollectionChanged += value;
            remove => base.CollectionChanged -= value;
        }

        #endregion

        internal TexturePaintLayerCollection(TexturePaintLayer parent, ObservableCollection<TexturePaintLayer> items)
            : base(items)
        {
            this.parent = parent;
            this.items = items;
        }

        #region Public Members

        /// <summary>
        /// Gets the parent child list instance.
        /// </summary>
        public TexturePaintLayer Parent => parent;

        /// <summary>
        /// Moves <paramref name="viewModel"/> to <paramref name="newIndex"/> index in the collection.
        /// </summary>
        /// <param name="viewModel">The instance of <see cref="TexturePaintLayer"/> object.</param>
        /// <param name="newIndex">The new index of the <paramref name="viewModel"/>.</param>
        public void Move(TexturePaintLayer viewModel, int newIndex)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            int index = items.IndexOf(viewModel);
            if (index == -1)
            {
                throw new ArgumentOutOfRangeException(nameof(viewModel));
            }

            items.Move(index, newIndex);
        }

        /// <summary>
        /// Moves the subset of child view model from <paramref name="oldIndex"/> to  <paramref name="newIndex"/> index in the collection.
        /// </summary>
        /// <param name="oldIndex">The old index of the child view model.</param>
        /// <param name="newIndex">The new index of the chiel view model.</param>
        public void Move(int oldIndex, int newIndex)
        {
            items.Move(oldIndex, newIndex);
        }

        /// <summary>
        /// Performs a custom sort operation with the specified comparer.
        /// </summary>
        /// <param name="comparison">The comparison method.</param>
        public void Sort(Comparison<TexturePaintLayer> comparison)
        {
            var sortableList = items.ToList();
            sortableList.Sort(comparison);

            Sort(sortableList);
        }

        /// <summary>
        /// Reorders the child view models within the collection as specified by the order of <paramref name="childList"/>.
        /// </summary>
        /// <param name="childList">The list of child view models as the desired order within the collection.</param>
        public void Sort(IList<TexturePaintLayer> childList)
        {
            foreach (var child in childList)
            {
                int oldIndex = items.IndexOf(child);
                int newIndex = childList.IndexOf(child);
                if (oldIndex != newIndex)
                {
                    items.Move(oldIndex, newIndex);
                }
            }
        }

        public void Clear()
        {
            var childs = items.ToArray();
            items.Clear();

            foreach (var child in childs)
            {
                child.Parent = null;
            }
        }

        #endregion
    }
}
