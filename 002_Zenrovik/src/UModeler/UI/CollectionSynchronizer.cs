/*
 * Mirrors changes of an observable source sequence into a separate list, converting each source
 * item to a target item through the subclass's GetItem. The constructor requires the source to
 * implement INotifyCollectionChanged and subscribes to it. From then on each change event is
 * replayed on the target list by index, and Dispose unsubscribes. Items already in the source at
 * construction are not copied: the target list changes only when an event arrives, and a Reset
 * rebuilds it from the whole source. The single-type form stores source items unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// ItemType is what the target list holds and SourceType is what the source yields. Source and
    /// target positions are treated as the same index, so the target has to start aligned with the
    /// source.
    /// </summary>
    public abstract class CollectionSynchronizer<ItemType, SourceType> : IDisposable
    {
        private readonly IList<ItemType> collection;
        private readonly IEnumerable<SourceType> sourceCollection;
        private bool isDisposed;

        public CollectionSynchronizer(IList<ItemType> collection, IEnumerable<SourceType> sourceCollection)
        {
            if (collection == null)
                throw new ArgumentNullException(nameof(collection));

            if (sourceCollection == null)
                throw new ArgumentNullException(nameof(sourceCollection));

            // A source that cannot report changes is rejected here, at construction, instead of
            // never syncing.
            if (!(sourceCollection is INotifyCollectionChanged))
                throw new ArgumentException(string.Format("Argument '{0}' must have Interface '{1}' implemented.", sourceCollection, typeof(INotifyCollectionChanged)), "sourceCollection");

            this.collection = collection;
            this.sourceCollection = sourceCollection;

            if (this.sourceCollection is INotifyCollectionChanged incc)
                incc.CollectionChanged += SourceCollection_CollectionChanged;
        }

        public void Dispose()
        {
            // Repeated calls do nothing, so the handler is detached only once.
            if (isDisposed)
                return;

            if (sourceCollection is INotifyCollectionChanged incc)
                incc.CollectionChanged -= SourceCollection_CollectionChanged;

            isDisposed = true;
        }

        private void SourceCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                // Each new item is converted and inserted at its own position. For example, two
                // items at NewStartingIndex 3 go to 3 and 4, keeping their order.
                case NotifyCollectionChangedAction.Add:
                    for (int i = 0; i < e.NewItems.Count; i++)
                    {
                        int index = e.NewStartingIndex + i;
                        var sourceItem = (SourceType)e.NewItems[i];
                        var item = GetItem(sourceItem);
                        collection.Insert(index, item);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        int index = e.OldStartingIndex + i;
                        collection.RemoveAt(index);
                    }
                    break;

                // Takes the target element at the old index out and re-inserts it at the new
                // index, reusing the already converted item instead of calling GetItem again.
                case NotifyCollectionChangedAction.Move:
                    var oldIndex = e.OldStartingIndex;
                    var newIndex = e.NewStartingIndex;
                    var moveItem = collection[oldIndex];
                    collection.RemoveAt(oldIndex);
                    collection.Insert(newIndex, moveItem);
                    break;

                // Each replaced slot is overwritten in place with a freshly converted item, so the
                // list length stays the same.
                case NotifyCollectionChangedAction.Replace:
                    for (int i = 0; i < e.OldItems.Count; i++)
                    {
                        var oldSourceItem = (SourceType)e.OldItems[i];
                        int index = e.OldStartingIndex + i;
                        var sourceItem = (SourceType)e.NewItems[i];
                        var item = GetItem(sourceItem);
                        collection[index] = item;
                    }
                    break;

                // The target is cleared and rebuilt by converting every item the source currently
                // enumerates, in source order.
                case NotifyCollectionChangedAction.Reset:
                    collection.Clear();
                    foreach (var sourceItem in sourceCollection)
                        collection.Add(GetItem(sourceItem));
                    break;
            }
        }

        /// <summary>
        /// Called for each inserted or replaced item and for every item on Reset. Its result is
        /// stored directly in the target list.
        /// </summary>
        protected abstract ItemType GetItem(SourceType sourceItem);
    }

    /// <summary>
    /// Identity form in which each source item is stored as is. The IReadOnlyCollection passed in
    /// must still implement INotifyCollectionChanged, or the base constructor throws
    /// ArgumentException.
    /// </summary>
    public class CollectionSynchronizer<T> : CollectionSynchronizer<T, T>
    {
        public CollectionSynchronizer(IList<T> collection, IReadOnlyCollection<T> sourceCollection)
            : base(collection, sourceCollection)
        {
        }

        protected override T GetItem(T sourceItem)
        {
            return sourceItem;
        }
    }
}
