/*
 * Holds the application's windows in an observable list that outside code can only read. Only this
 * assembly adds or removes windows through the internal methods, while other code can count,
 * index, enumerate and watch for changes.
 */
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

namespace Zenrovik.UModeler.UI
{
    public sealed class WindowCollection : IEnumerable<Window>, INotifyCollectionChanged
    {
        private readonly Application application;
        private readonly ObservableCollection<Window> windowList = new ObservableCollection<Window>();

        internal WindowCollection(Application application)
        {
            this.application = application;
        }

        #region Public Methods/Operators/Extensions

        public int Count => this.windowList.Count;

        public Window this[int index] => this.windowList[index];

        #endregion

        #region Internal Methods/Operators/Extensions

        internal void Add(Window window)
        {
            this.windowList.Add(window);
        }

        internal void Remove(Window window)
        {
            this.windowList.Remove(window);
        }

        internal void Activate(Window window)
        {
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Handlers are attached straight to the inner ObservableCollection, so the sender they
        /// receive is that collection, not this wrapper.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add
            {
                this.windowList.CollectionChanged += value;
            }
            remove
            {
                this.windowList.CollectionChanged -= value;
            }
        }

        #endregion

        /// <summary>
        /// Enumerates the live list; adding or removing a window during the loop makes the
        /// enumerator throw.
        /// </summary>
        IEnumerator<Window> IEnumerable<Window>.GetEnumerator()
        {
            foreach (var window in this.windowList)
            {
                yield return window;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var window in this.windowList)
            {
                yield return window;
            }
        }
    }
}
