/*
 * A panel that stacks its layout items in one row or column, chosen by Orientation (vertical by
 * default). Measure walks the items in order and gives each the space left over by the items
 * before it. It sums sizes plus margins along the stacking axis and keeps the largest size plus
 * margins across it. Arrange then places the items back to back from the padding origin, each slot
 * spanning the panel's full cross-axis size. Along the axis, arrange uses an item's fixed size
 * when one is set and its measured desired size otherwise, so arrange depends on a prior measure
 * pass.
 */
using System;
using System.Linq;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class StackPanel : Panel
    {
        public static readonly UIElementProperty OrientationProperty = UIElementProperty.Register<StackPanel, Orientation>("Orientation", new FrameworkElementPropertySettings<StackPanel, Orientation>(FrameworkElementPropertyFlags.Layout)
        {
            DefaultValue = Orientation.Vertical
        });

        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }

        protected override Size OnMeasure(Size availableSize)
        {
            // Any value other than Horizontal stacks vertically.
            if (Orientation == Orientation.Horizontal)
            {
                return this.MeasureHorizontal(availableSize);
            }
            else
            {
                return this.MeasureVertical(availableSize);
            }
        }

        protected override Size OnArrange(Size availableSize)
        {
            if (Orientation == Orientation.Horizontal)
            {
                return this.ArrangeHorizontal(availableSize);
            }
            else
            {
                return this.ArrangeVertical(availableSize);
            }
        }

        private Size MeasureHorizontal(Size availableSize)
        {
            // The base pass runs first; the size this method reports is the stacked total computed
            // below.
            base.OnMeasure(availableSize);

            FrameworkElement[] layoutItems = this.LayoutItems;

            float desiredWidth = 0;
            float maxDesiredHeight = 0;

            Size remainingSize = availableSize;
            foreach (var item in layoutItems)
            {
                // A finite Width means a fixed width; positive infinity means the item is sized by
                // its content.
                if (!float.IsPositiveInfinity(item.Width))
                {
                    Thickness margin = item.Margin;
                    // Example: Width 50 with 5 left and 5 right margin gets a 60-wide constraint,
                    // adds 60 to desiredWidth and takes 60 from the remaining width.
                    Size childSize = new Size(item.Width + margin.Horizontal, remainingSize.Height);
                    item.Measure(childSize);

                    float width = item.Width;
                    // Height across the stack is the fixed height if set, otherwise the measured
                    // one.
                    float height = float.IsPositiveInfinity(item.Height) ? item.DesiredSize.Height : item.Height;

                    maxDesiredHeight = Math.Max(maxDesiredHeight, height + margin.Vertical);
                    desiredWidth += width + margin.Horizontal;
                    // Nothing clamps the remaining width, so after overflow later items are
                    // measured with a negative width.
                    remainingSize.Width -= width + margin.Horizontal;
                }
                else
                {
                    Thickness margin = item.Margin;
                    // A content-sized item is offered the whole remaining space; its margin is
                    // added only after measuring.
                    Size childSize = new Size(remainingSize.Width, remainingSize.Height);
                    item.Measure(childSize);

                    float width = item.DesiredSize.Width;
                    float height = float.IsPositiveInfinity(item.Height) ? item.DesiredSize.Height : item.Height;


                    maxDesiredHeight = Math.Max(maxDesiredHeight, height + margin.Vertical);
                    desiredWidth += width + margin.Horizontal;
                    remainingSize.Width -= width + margin.Horizontal;
                }
            }

            // Example: item A with Width 50, desired height 20 and no margin, then item B
            // auto-sized at 30 by 40, gives 80 by 40.
            return new Size(desiredWidth, maxDesiredHeight);
        }

        private Size ArrangeHorizontal(Size availableSize)
        {
            Size finalLayoutSize = base.OnArrange(availableSize);

            Thickness padding = Thickness.Empty;


            // Padding is Thickness.Empty, so the slot and the start position come straight from
            // the base arrange size and that Thickness's Left and Top.
            Size layoutSlotSize = finalLayoutSize - padding;
            FrameworkElement[] layoutItems = this.LayoutItems;

            Point currentPosition = new Point(padding.Left, padding.Top);
            foreach (var item in layoutItems)
            {
                if (!float.IsPositiveInfinity(item.Width))
                {
                    Thickness margin = item.Margin;
                    // Each slot spans the full layout height; its width is the fixed width plus
                    // the horizontal margin.
                    Size childSize = new Size(item.Width + margin.Horizontal, layoutSlotSize.Height);
                    Rect itemRect = new Rect(currentPosition, childSize);
                    item.Arrange(itemRect);

                    // The next item starts where this slot ends, so items sit back to back with no
                    // gap beyond their margins.
                    currentPosition.X += childSize.Width;
                    layoutSlotSize.Width -= childSize.Width;
                }
                else
                {
                    Thickness margin = item.Margin;
                    // Content-sized items reuse DesiredSize from the last measure pass, plus their
                    // margin.
                    Size childSize = new Size(item.DesiredSize.Width + margin.Horizontal, layoutSlotSize.Height);
                    Rect itemRect = new Rect(currentPosition, childSize);
                    item.Arrange(itemRect);

                    currentPosition.X += childSize.Width;
                    layoutSlotSize.Width -= childSize.Width;
                }
            }

            // Returns the base arrange size, not the sum of the slots, so overflowing items extend
            // past the panel's reported size.
            return finalLayoutSize;
        }

        private Size MeasureVertical(Size availableSize)
        {
            base.OnMeasure(availableSize);

            FrameworkElement[] layoutItems = this.LayoutItems;

            float maxDesiredWidth = 0;
            float desiredHeight = 0;
            Size remainingSize = availableSize;
            foreach (var item in layoutItems)
            {
                // Vertical mirror of MeasureHorizontal: a finite Height means a fixed height.
                if (!float.IsPositiveInfinity(item.Height))
                {
                    Thickness margin = item.Margin;
                    // The item gets the full remaining width and its fixed height plus vertical
                    // margin.
                    Size childSize = new Size(remainingSize.Width, item.Height + margin.Vertical);
                    item.Measure(childSize);

                    float width = float.IsPositiveInfinity(item.Width) ? item.DesiredSize.Width : item.Width;
                    float height = item.Height;

                    desiredHeight += height + margin.Vertical;
                    maxDesiredWidth = Math.Max(maxDesiredWidth, width + margin.Horizontal);
                    // Example: Height 30 with 2 top and 2 bottom margin adds 34 to desiredHeight
                    // and takes 34 from the remaining height.
                    remainingSize.Height -= height + margin.Vertical;
                }
                else
                {
                    Thickness margin = item.Margin;
                    // A content-sized item is measured against all remaining space.
                    Size childSize = new Size(remainingSize.Width, remainingSize.Height);
                    item.Measure(childSize);

                    float width = float.IsPositiveInfinity(item.Width) ? item.DesiredSize.Width : item.Width;
                    float height = item.DesiredSize.Height;


                    desiredHeight += height + margin.Vertical;
                    maxDesiredWidth = Math.Max(maxDesiredWidth, width + margin.Horizontal);
                    remainingSize.Height -= height + margin.Vertical;
                }
            }

            // Width is the widest item plus its horizontal margin; height is the sum of all item
            // heights and margins.
            return new Size(maxDesiredWidth, desiredHeight);
        }

        private Size ArrangeVertical(Size availableSize)
        {
            Size finalLayoutSize = base.OnArrange(availableSize);

            Thickness padding = Thickness.Empty;


            Size layoutSlotSize = finalLayoutSize - padding;
            FrameworkElement[] layoutItems = this.LayoutItems;

            Point currentPosition = new Point(padding.Left, padding.Top);
            foreach (var item in layoutItems)
            {
                if (!float.IsPositiveInfinity(item.Height))
                {
                    Thickness margin = item.Margin;
                    // Each slot spans the full layout width; its height is the fixed height plus
                    // the vertical margin.
                    Size childSize = new Size(layoutSlotSize.Width, item.Height + margin.Vertical);
                    Rect itemRect = new Rect(currentPosition, childSize);
                    item.Arrange(itemRect);

                    // Advances the next item's top edge by this slot's height.
                    currentPosition.Y += childSize.Height;
                    layoutSlotSize.Height -= childSize.Height;
                }
                else
                {
                    Thickness margin = item.Margin;
                    // Uses the height found in the last measure pass plus the vertical margin.
                    Size childSize = new Size(layoutSlotSize.Width, item.DesiredSize.Height + margin.Vertical);
                    Rect itemRect = new Rect(currentPosition, childSize);
                    item.Arrange(itemRect);

                    currentPosition.Y += childSize.Height;
                    layoutSlotSize.Height -= childSize.Height;
                }
            }

            // Like ArrangeHorizontal, this returns the base arrange size rather than the stacked
            // total.
            return finalLayoutSize;
        }
    }
}
