/*
 * Hosts an items control's panel as its only visual child and lays it out. Assigning Panel moves
 * the visual parent link from the old panel to the new one. Measure and arrange run the base logic
 * first, then return the panel's own measured or arranged size when the panel can be measured, and
 * the base result otherwise.
 */
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    public class ItemsPresenter : FrameworkElement
    {
        private Panel panel;

        internal Panel Panel
        {
            get => panel;
            set
            {
                // The old panel is detached before the field is replaced, so it no longer points
                // to this presenter as its parent.
                panel?.SetVisualParent(null);
                panel = value;
                panel?.SetVisualParent(this);
            }
        }

        protected override Size OnMeasure(Size availableSize)
        {
            var desiredSize = base.OnMeasure(availableSize);

            var panel = this.Panel;
            if (panel != null && panel.CanMeasure())
            {
                // The panel's measured size replaces the base result, so the presenter takes the
                // panel's size.
                return LayoutUtility.MeasureSize(panel, availableSize);
            }

            return desiredSize;
        }

        protected override Size OnArrange(Size availableSize)
        {
            var desiredSize = base.OnArrange(availableSize);

            var panel = this.Panel;
            if (panel != null && panel.CanMeasure())
            {
                return LayoutUtility.ArrangeSize(panel, availableSize);
            }

            return desiredSize;
        }
    }
}
