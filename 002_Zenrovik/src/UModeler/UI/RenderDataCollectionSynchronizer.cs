/*
 * Keeps a list of RenderData in step with an observable list of framework elements, storing each
 * element's RenderData at that element's position.
 */
using System.Collections.Generic;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    internal sealed class RenderDataCollectionSynchronizer : CollectionSynchronizer<RenderData, FrameworkElement>
    {
        public RenderDataCollectionSynchronizer(IList<RenderData> collection, IEnumerable<FrameworkElement> sourceCollection)
            : base(collection, sourceCollection)
        {
        }

        protected override RenderData GetItem(FrameworkElement sourceItem)
        {
            // Read at conversion time. A later change to an element's RenderData shows up only
            // when that slot is replaced or reset.
            return sourceItem.RenderData;
        }
    }
}
