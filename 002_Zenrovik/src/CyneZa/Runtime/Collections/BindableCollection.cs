/*
 * Keeps an observable collection and an external IList<T> in step, and adds a single-selection
 * layer on top. BindableCollection copies the list's items in on Attach. While attached, its
 * CollectionChanged handler replays later adds, removes, replaces, moves and resets onto the same
 * positions of the list. Bulk loads and clears done by Attach, Detach and Refresh unhook that
 * handler first, so they don't echo back into the list. SelectableObservableCollection tracks a
 * current index that follows its item through inserts, moves and removals. It refuses to remove or
 * clear while something is selected, and raises change notifications for CurrentIndex and
 * CurrentItem.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using Zenrovik.UModeler.Loggings;

namespace Zenrovik.CyneZa.Runtime.Collections
{
    public class BindableCollection<T> : ObservableCollection<T>
        where T : class
    {
        public BindableCollection()
        {
            // An unattached collection keeps the handler subscribed; the handler returns early
            // while no list is set.
            CollectionChanged += Base_CollectionChanged;
        }

        /// <summary>
        /// This overload does not subscribe directly. OnAttach ends by adding the handler, so the
        /// collection leaves the constructor attached and synchronized.
        /// </summary>
        public BindableCollection(IList<T> list)
            : base()
        {
            Attach(list);
        }

        /// <summary>Refreshes the collection's view.</summary>
        /// <param name="func">function that converts an item.</param>
        public void Refresh(Func<T, T> func)
        {
            // Requires an attached list. Rebuilds this collection from the list, passing each item
            // through func, without writing back, so the view can hold converted items while the
            // list keeps the originals.
            CollectionChanged -= Base_CollectionChanged;
            Clear();
            foreach (var item in list)
            {
                Add(func(item));
            }
            CollectionChanged += Base_CollectionChanged;
        }

        /// <summary>Refreshes the collection's view.</summary>
        public void Refresh()
        {
            // Identity conversion: reloads the list's items as they are.
            Refresh(item => item);
        }

        /// <summary>Flags the collection to be attached to the list.</summary>
        public void Attach()
        {
            // Appends every item of the attached list; Attach(list) calls this right after storing
            // the list.
            OnAttach();
        }

        /// <summary>Attaches the collection to the list.</summary>
        /// <param name="list">list to attach to.</param>
        public void Attach(IList<T> list)
        {
            // A second Attach throws rather than rebinding; Detach first.
            if (this.list != null)
            {
                throw new InvalidOperationException("It's already attached to the list.");
            }

            if (list == null)
            {
                throw new ArgumentNullException(nameof(list));
            }

            this.list = list;
            Attach();
        }

        /// <summary>Detaches the collection from the list.</summary>
        public void Detach()
        {
            OnDetach();
        }

        /// <summary>Detaches the collection from the list.</summary>
        /// <param name="list">list to detach from.</param>
        public void Detach(IList<T> list)
        {
            // Unlike Attach, bad arguments here are logged and ignored instead of thrown.
            if (this.list == null)
            {
                UMLogger.Error("It is not attached to a list.", nameof(BindableCollection<T>));
                return;
            }

            if (list == null)
            {
                UMLogger.Error("Null list.", nameof(BindableCollection<T>));
                return;
            }

            // Reference comparison: the argument must be the very list object that was attached.
            if (this.list != list)
            {
                UMLogger.Error($"Argument '{list}' is not the same as the attached list.", nameof(BindableCollection<T>));
                return;
            }

            // Clears this collection while the handler is unhooked, so the list keeps its items,
            // then drops the reference.
            Detach();
            this.list = null;
        }

        /// <inheritdoc />
        protected override void ClearItems()
        {
            base.ClearItems();
        }

        /// <summary>
        /// Called when attached.
        /// </summary>
        protected virtual void OnAttach()
        {
            // Unhooked so that Add here does not insert each item back into the list it came from.
            // Removing a handler that is not subscribed does nothing, which lets the constructor
            // path call this.
            CollectionChanged -= Base_CollectionChanged;

            foreach (var item in list)
            {
                Add(item);
            }

            CollectionChanged += Base_CollectionChanged;
        }

        /// <summary>
        /// Called when detached.
        /// </summary>
        protected virtual void OnDetach()
        {
            // In the selectable subclass, Clear throws while an item is current, so detaching
            // requires that nothing is selected.
            CollectionChanged -= Base_CollectionChanged;

            Clear();

            CollectionChanged += Base_CollectionChanged;
        }
        /// <summary>
        /// The list being mirrored; null while detached.
        /// </summary>
        private IList<T> list;
        private void Base_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // While detached, changes stay local.
            if (list == null)
            {
                return;
            }

            var collectionChangedAction = e.Action;

            switch (collectionChangedAction)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        for (int i = 0; i < e.NewItems.Count; i++)
                        {
                            // Items land at the same positions in the list as in this collection,
                            // which relies on both holding the same sequence before the change.
                            int newIndex = e.NewStartingIndex + i;
                            var item = e.NewItems[i] as T;
                            list.Insert(newIndex, item);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Remove:
                    {
                        // Removes by position, not by value, so whatever the list holds at that
                        // index is dropped.
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            int oldIndex = e.OldStartingIndex + i;
                            var item = list[oldIndex];
                            list.RemoveAt(oldIndex);
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Replace:
                    {
                        for (int i = 0; i < e.OldItems.Count; i++)
                        {
                            var oldItem = e.OldItems[i];
                            int oldIndex = e.OldStartingIndex + i;
                            var newItem = e.NewItems[i] as T;
                            list[oldIndex] = newItem;
                        }
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    {
                        // A move is replayed as a remove followed by an insert at the new index,
                        // the same way ObservableCollection reports its Move indices.
                        int oldIndex = e.OldStartingIndex;
                        int newIndex = e.NewStartingIndex;
                        var item = list[oldIndex];
                        list.RemoveAt(oldIndex);
                        list.Insert(newIndex, item);
                    }
                    break;
                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        // Clear on this collection raises Reset, so outside the unhooked paths,
                        // clearing the view also empties the list.
                        list.Clear();
                    }
                    break;
            }
        }

    }

    /// <summary>
    /// 선택이 가능하고, 원복원소를 바꿀 수 있으며 공유가능한 ObservableCollection.
    /// 원본원소 : 명령 또는 모델을 통해 변경.
    /// </summary>
    public class SelectableObservableCollection<T> : BindableCollection<T>
        where T : class
    {
        public SelectableObservableCollection(IList<T> list) : base(list)
        { }
        /// <summary>
        /// -1 means nothing is selected; any other value is an index into this collection.
        /// </summary>
        private int currentIndex = -1;
        public int CurrentIndex
        {
            get
            {
                return currentIndex;
            }
            set
            {
                // Accepts -1 through Count - 1, and both notifications fire only on an actual
                // change.
                if (value < -1 || Count <= value)
                {
                    throw new ArgumentOutOfRangeException(nameof(value));
                }

                if (currentIndex != value)
                {
                    currentIndex = value;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentIndex)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentItem)));
                }
            }
        }

        public T CurrentItem
        {
            get
            {
                if (currentIndex != -1)
                {
                    return this[currentIndex];
                }

                return null;
            }
            set
            {
                // null clears the selection; any other value must be in the collection. With
                // duplicates, IndexOf picks the first occurrence.
                if (value != null && !Contains(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), $"Value '{value}' is not in the collection.");
                }

                int newIndex = value != null ? IndexOf(value) : -1;
                if (currentIndex != newIndex)
                {
                    currentIndex = newIndex;
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentIndex)));
                    OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentItem)));
                }
            }
        }

        /// <summary>
        /// ObservableCollection exposes its PropertyChanged event only as protected. This publishes
        /// the same event publicly, so outside code can subscribe to CurrentIndex and CurrentItem
        /// changes.
        /// </summary>
        public new event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                base.PropertyChanged += value;
            }
            remove
            {
                base.PropertyChanged -= value;
            }
        }

        protected override void OnCollectionChanged(System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Adjusts currentIndex before the base raises the event, so handlers, including the
            // list sync, see the updated selection. Remove is handled in RemoveItem, and Replace
            // leaves positions unchanged.
            int oldIndex = currentIndex;

            switch (e.Action)
            {
                case System.Collections.Specialized.NotifyCollectionChangedAction.Add:
                    {
                        if (e.NewStartingIndex <= oldIndex)
                        {
                            // Example: with current 2 and one item inserted at 1 or 2, current
                            // becomes 3 and still names the same item.
                            currentIndex += e.NewItems.Count;
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Move:
                    {
                        if (e.OldStartingIndex == oldIndex)
                        {
                            // Examples for these branches with current 3: an item moved from 1 to
                            // 4 shifts current to 2, and an item moved from 5 to 0 shifts it to 4.
                            // If the current item itself moves, current simply takes its new
                            // index.
                            currentIndex = e.NewStartingIndex;
                        }
                        else if (e.OldStartingIndex < oldIndex && e.NewStartingIndex >= oldIndex)
                        {
                            currentIndex--;
                        }
                        else if (e.OldStartingIndex > oldIndex && e.NewStartingIndex <= oldIndex)
                        {
                            currentIndex++;
                        }
                    }
                    break;

                case System.Collections.Specialized.NotifyCollectionChangedAction.Reset:
                    {
                        // A reset leaves nothing selected.
                        currentIndex = -1;
                    }
                    break;
            }

            base.OnCollectionChanged(e);

            // Notifications go out after the base event, and only when the index actually changed.
            if (oldIndex != currentIndex)
            {
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentIndex)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentItem)));
            }
        }

        protected override void RemoveItem(int index)
        {
            // The selection must be cleared before the selected item is removed; the modifier
            // commands set CurrentIndex to -1 before removing.
            if (currentIndex == index)
            {
                throw new ArgumentException($"The '{index}' th item cannot be deleted because it is the current item.");
            }

            base.RemoveItem(index);

            // Example: with current 4 and item 1 removed, current becomes 3, so it still names the
            // same item.
            if (index < currentIndex)
            {
                currentIndex--;
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentIndex)));
                OnPropertyChanged(new PropertyChangedEventArgs(nameof(CurrentItem)));
            }
        }

        protected override void ClearItems()
        {
            // Clear is refused while an item is selected; set CurrentIndex to -1 first.
            if (currentIndex != -1)
            {
                throw new InvalidOperationException($"'{nameof(currentIndex)}' != '{-1}', so Method '{nameof(Clear)}' cannot be executed.");
            }

            base.ClearItems();
        }
    }
}
