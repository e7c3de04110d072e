/*
 * Tracks which container elements were created for which items, allowing several containers per
 * item. Null items get their own key. Containers can be looked up, taken back one at a time, or
 * all enumerated.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Controls
{
    internal class ContainerCollection : IEnumerable<FrameworkElement>
    {
        /// <summary>
        /// Duplicate calls for the same item and container append the container again. Nothing is
        /// deduplicated.
        /// </summary>
        public void Add(object item, FrameworkElement container)
        {
            var key = GetKey(item);
            if (!containerByItem.ContainsKey(key)) {
                containerByItem.Add(key, new List<FrameworkElement>());
            }
            containerByItem[key].Add(container);
        }

        /// <summary>
        /// Throws KeyNotFoundException from the dictionary indexer if the item was never added. An
        /// emptied list stays in the dictionary.
        /// </summary>
        public void Remove(object item, FrameworkElement container)
        {
            var key = GetKey(item);
            containerByItem[key].Remove(container);
        }

        public void Clear()
        {
            containerByItem.Clear();
        }

        /// <summary>
        /// Takes the most recently added container for the item, last in first out, and removes it.
        /// Returns null when the item is unknown or has none left.
        /// </summary>
        public FrameworkElement Pop(object item)
        {
            var key = GetKey(item);
            if (containerByItem.ContainsKey(key)) {
                var containers = containerByItem[key];
                if (containers.Any()) {
                    var container = containers.Last();
                    containers.RemoveAt(containers.Count - 1);
                    return container;
                }
            }
            return null;
        }


        /// <summary>item に対応したコンテナが存在するかどうかを返します。</summary>
        /// <param name="item">item。</param>
        /// <returns>存在するかどうか。</returns>
        public bool ContainsByItem(object item)
        {
            var key = GetKey(item);
            return (containerByItem.ContainsKey(key) && containerByItem[key].Any());
        }

        /// <summary>
        /// Single throws if the item has no containers or more than one, and the indexer throws if
        /// the item was never added.
        /// </summary>
        public FrameworkElement GetByItem(object item)
        {
            var key = GetKey(item);
            var container = containerByItem[key]
                .Single();
            return container;
        }

        /// <summary>
        /// Returns the stored list itself, so later Add, Remove or Pop calls are visible through
        /// it.
        /// </summary>
        public IEnumerable<FrameworkElement> GetManyByItem(object item)
        {
            var key = GetKey(item);
            return containerByItem[key];
        }

        /// <summary>
        /// Dictionary rejects null keys, so null items are stored under DBNull.Value.
        /// </summary>
        private static object GetKey(object item)
        {
            return item ?? DBNull.Value;
        }

        /// <summary>
        /// Yields every container, grouped by item in dictionary order. Items whose lists were
        /// emptied yield nothing.
        /// </summary>
        IEnumerator<FrameworkElement> IEnumerable<FrameworkElement>.GetEnumerator()
        {
            foreach (var pair in containerByItem) {
                var containers = pair.Value;
                foreach (var container in containers) {
                    yield return container;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var pair in containerByItem) {
                var containers = pair.Value;
                foreach (var container in containers) {
                    yield return container;
                }
            }
        }

        private readonly Dictionary<object, List<FrameworkElement>> containerByItem = new Dictionary<object, List<FrameworkElement>>();
    }
}
