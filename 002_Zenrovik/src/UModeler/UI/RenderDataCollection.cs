/*
 * Pools RenderData objects by element. Initialize gives an element its pooled entry, or one made
 * by the creator, and then loads it. Release unloads the element and puts its RenderData back in
 * the pool. Dispose disposes what the pool holds. A running count of created entries falls with
 * each disposal and warns if it is not zero at the end. Enumeration yields only pooled entries,
 * not those held by elements.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Zenrovik.UModeler.UI
{
    internal sealed class RenderDataCollection : IEnumerable<RenderData>
    {
        private readonly FrameworkElement root;
        private readonly Func<FrameworkElement, RenderData> creator;

        /// <summary>
        /// Every creator call raises this count, and only disposal in Dispose lowers it.
        /// </summary>
        private int renderDataCount;
        private readonly Dictionary<FrameworkElement, RenderData> junk = new Dictionary<FrameworkElement, RenderData>();

        public RenderDataCollection(FrameworkElement root, Func<FrameworkElement, RenderData> creator)
        {
            this.creator = creator;
            // The root's data is created at once and pooled, so Initialize on the root reuses it
            // instead of calling the creator.
            this.Root = creator(root);
            junk.Add(root, this.Root);
            renderDataCount++;
        }

        public RenderData Root { get; }

        public void Initialize(FrameworkElement frameworkElement)
        {
            if (junk.ContainsKey(frameworkElement) == false)
            {
                junk.Add(frameworkElement, this.creator(frameworkElement));
                renderDataCount++;
            }

            var renderData = junk[frameworkElement];
            var parentRenderData = frameworkElement.VisualParent?.RenderData;
            // Removing the entry hands it to the element, so a second Initialize without a Release
            // calls the creator again.
            junk.Remove(frameworkElement);

            frameworkElement.RenderData = renderData;
            frameworkElement.Load();
        }

        public void Release(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            if (frameworkElement.RenderData == null)
            {
                throw new ArgumentException("there is no render data", nameof(frameworkElement));
            }

            var renderData = frameworkElement.RenderData;
            // Unload runs while RenderData is still set, and only then is the data cleared and
            // returned to the pool.
            frameworkElement.Unload();
            frameworkElement.RenderData = null;
            junk.Add(frameworkElement, renderData);
        }

        public void Dispose()
        {
            // Entries still held by elements, and pooled entries that are not IDisposable, keep
            // the count above zero. Example: three created and two released leaves a count of 1
            // and a warning.
            foreach (var keyValue in junk)
            {
                if (keyValue.Value is IDisposable disposable)
                {
                    disposable.Dispose();
                    this.renderDataCount--;
                }
            }

            junk.Clear();

            if (this.renderDataCount != 0)
            {
                Debug.LogWarning("render data count is not 0");
            }
        }

        IEnumerator<RenderData> IEnumerable<RenderData>.GetEnumerator()
        {

            // Only pooled entries are yielded.
            foreach (var renderData in junk.Values)
            {
                yield return renderData;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var renderData in junk.Values)
            {
                yield return renderData;
            }
        }
    }

}
