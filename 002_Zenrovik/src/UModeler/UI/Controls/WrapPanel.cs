/*
 * Places child elements one after another along a line and starts a new line either when the next
 * child would overflow the available extent or, if CountPerLine is non-zero, after exactly that
 * many children. Orientation chooses whether lines run left to right and stack downward, or run
 * top to bottom and stack rightward. Measuring first measures every child against the full
 * available size, then adds up their desired sizes plus margins to get the panel's size. Arranging
 * repeats the same walk to place each child, so measure must run before arrange, because arrange
 * reads DesiredSize.
 */
using System.Collections.Generic;

using Size = Zenrovik.UModeler.UI.Data.Size;
using Point = Zenrovik.UModeler.UI.Data.Point;
using Thickness = Zenrovik.UModeler.UI.Data.Thickness;

namespace Zenrovik.UModeler.UI.Controls
{
    public class WrapPanel : Panel
    {
        public static readonly UIElementProperty OrientationProperty =
            UIElementProperty.Register<WrapPanel, Orientation>(nameof(Orientation), Orientation.Horizontal);

        /// <summary>
        /// Zero selects wrapping by available space; any other value fixes how many children go on
        /// each line.
        /// </summary>
        public static readonly UIElementProperty CountPerLineProperty = UIElementProperty.Register<WrapPanel, int>("CountPerLine");

        public int CountPerLine
        {
            get
            {
                return (int)GetValue(CountPerLineProperty);
            }
            set
            {
                SetValue(CountPerLineProperty, value);
            }
        }

        public Orientation Orientation
        {
            get
            {
                return (Orientation)GetValue(OrientationProperty);
            }
            set
            {
                SetValue(OrientationProperty, value);
            }
        }

        protected override Size OnMeasure(Size availableSize)
        {
            // The base measurement result is discarded; the panel's size comes only from its
            // children.
            base.OnMeasure(availableSize);

            if (Orientation == Orientation.Horizontal)
            {
                return MeasureHorizontal(availableSize);
            }
            else
            {
                return MeasureVertical(availableSize);
            }
        }

        protected override Size OnArrange(Size availableSize)
        {
            // Children are laid out within the full available size, and the base result is what is
            // returned.
            Size outerSize = base.OnArrange(availableSize);
            Size innerSize = availableSize;

            if (Orientation == Orientation.Horizontal)
            {
                ArrangeHorizontal(innerSize);
            }
            else
            {
                ArrangeVertical(innerSize);
            }

            return outerSize;
        }

        private Size MeasureHorizontal(Size availableSize)
        {
            FrameworkElement[] items = LayoutItems;

            foreach (var item in items)
            {
                // Each child is given the panel's whole available size, not the space left on the
                // current line, so its desired size does not depend on where it ends up.
                item.Measure(availableSize);
            }

            return CountPerLine == 0 ?
                MeasureHorizontal(items, availableSize) :
                MeasureHorizontal(items, CountPerLine);
        }

        private Size MeasureVertical(Size availableSize)
        {
            FrameworkElement[] items = LayoutItems;

            foreach (var item in items)
            {
                item.Measure(availableSize);
            }

            return CountPerLine == 0 ?
                MeasureVertical(items, availableSize) :
                MeasureVertical(items, CountPerLine);
        }

        private void ArrangeHorizontal(Size innerSize)
        {
            if (CountPerLine == 0)
            {
                Point innerLocation = Point.Empty;
                Size renderedSize = Size.Empty;

                foreach (FrameworkElement item in LayoutItems)
                {
                    Thickness margin = item.Margin;
                    Size desiredSize = item.DesiredSize + margin;

                    // The X != 0 test keeps the first child of each line on that line, so a child
                    // wider than the panel sits alone on its own line. Example: with width 100 and
                    // children 60 and 50 wide, the second would end at 110, so it moves to X 0
                    // below the lowest child so far.
                    if (innerLocation.X != 0 && innerLocation.X + desiredSize.Width > innerSize.Width)
                    {
                        // The new line starts below the lowest bottom edge placed so far, not just
                        // below the previous child.
                        innerLocation.Y = renderedSize.Height;
                        innerLocation.X = 0;

                        item.Arrange(new Data.Rect(innerLocation, desiredSize));

                        // The wrapped child occupies 0 to its own width, so the next child starts
                        // at that width.
                        innerLocation.X = desiredSize.Width;
                        renderedSize.Height = System.Math.Max(innerLocation.Y + desiredSize.Height, renderedSize.Height);
                    }
                    else
                    {
                        item.Arrange(new Data.Rect(innerLocation, desiredSize));

                        innerLocation.X += desiredSize.Width;
                        renderedSize.Height = System.Math.Max(innerLocation.Y + desiredSize.Height, renderedSize.Height);
                    }
                }
            }
            else
            {
                int columnCount = CountPerLine;

                Point innerLocation = Point.Empty;
                float lineHeight = 0;

                int index = 0;
                foreach (FrameworkElement item in LayoutItems)
                {
                    Thickness margin = item.Margin;
                    Size desiredSize = item.DesiredSize + margin;

                    Data.Rect rect = new Data.Rect(innerLocation, desiredSize);
                    item.Arrange(rect);

                    innerLocation.X += desiredSize.Width;
                    lineHeight = System.Math.Max(lineHeight, desiredSize.Height);

                    index++;
                    // Example: with CountPerLine 3, the third child closes the line; Y grows by
                    // that line's tallest child and X goes back to 0.
                    if (index == columnCount)
                    {
                        innerLocation.Y += lineHeight;
                        innerLocation.X = 0;
                        lineHeight = 0;
                        index = 0;
                    }
                }
            }
        }

        private void ArrangeVertical(Size innerSize)
        {
            if (CountPerLine == 0)
            {
                Point innerLocation = Point.Empty;
                Size renderedSize = Size.Empty;

                foreach (FrameworkElement item in LayoutItems)
                {
                    Thickness margin = item.Margin;
                    Size desiredSize = item.DesiredSize + margin;

                    // Works like the horizontal wrap: the first child of a column never wraps, and
                    // a new column starts to the right of the furthest right edge so far.
                    if (innerLocation.Y != 0 && innerLocation.Y + desiredSize.Height > innerSize.Height)
                    {
                        innerLocation.X = renderedSize.Width;
                        innerLocation.Y = 0;

                        item.Arrange(new Data.Rect(innerLocation, desiredSize));

                        innerLocation.Y = desiredSize.Height;
                        renderedSize.Width = System.Math.Max(innerLocation.X + desiredSize.Width, renderedSize.Width);
                    }
                    else
                    {
                        item.Arrange(new Data.Rect(innerLocation, desiredSize));

                        innerLocation.Y += desiredSize.Height;
                        renderedSize.Width = System.Math.Max(innerLocation.X + desiredSize.Width, renderedSize.Width);
                    }
                }
            }
            else
            {
                int rowCount = CountPerLine;

                Point innerLocation = Point.Empty;
                float lineWidth = 0;

                int index = 0;
                foreach (FrameworkElement item in LayoutItems)
                {
                    Thickness margin = item.Margin;
                    Size desiredSize = item.DesiredSize + margin;

                    Data.Rect rect = new Data.Rect(innerLocation, desiredSize);
                    item.Arrange(rect);

                    innerLocation.Y += desiredSize.Height;
                    lineWidth = System.Math.Max(desiredSize.Width, lineWidth);

                    index++;
                    // After rowCount children, the next column starts to the right of the widest
                    // child in the finished column.
                    if (index == rowCount)
                    {
                        innerLocation.X += lineWidth;
                        innerLocation.Y = 0;
                        lineWidth = 0;
                        index = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Replays the wrap-by-space placement without arranging anything, taking the lowest bottom
        /// edge as the height and the furthest right edge as the width.
        /// </summary>
        private static Size MeasureHorizontal(IEnumerable<FrameworkElement> items, Size innerSize)
        {
            Point innerLocation = Point.Empty;
            Size renderedSize = Size.Empty;

            foreach (FrameworkElement item in items)
            {
                Thickness margin = item.Margin;
                Size desiredSize = item.DesiredSize + margin;

                if (innerLocation.X != 0 && innerLocation.X + desiredSize.Width > innerSize.Width)
                {
                    innerLocation.Y = renderedSize.Height;
                    // The wrapped child starts the new line at X 0, so X becomes its width.
                    innerLocation.X = desiredSize.Width;

                    renderedSize.Height = System.Math.Max(innerLocation.Y + desiredSize.Height, renderedSize.Height);
                }
                else
                {
                    innerLocation.X += desiredSize.Width;

                    renderedSize.Height = System.Math.Max(innerLocation.Y + desiredSize.Height, renderedSize.Height);
                }

                renderedSize.Width = System.Math.Max(innerLocation.X, renderedSize.Width);
                // Width is capped at the available width, so a child wider than the panel still
                // reports only the panel's width; when the available width is positive infinity,
                // Min leaves the measured width unchanged.
                renderedSize.Width = System.Math.Min(innerSize.Width, renderedSize.Width);
            }

            return renderedSize;
        }

        /// <summary>
        /// Example with 2 per line, no margins and children of 30x10, 40x20 and 50x15: the first
        /// line is 70 wide and 20 high, the second is 50 wide and 15 high, giving 70 by 35.
        /// </summary>
        private static Size MeasureHorizontal(IEnumerable<FrameworkElement> items, int columnCount)
        {
            float maxHeight = 0;
            float lineHeight = 0;
            float maxWidth = 0;
            float lineWidth = 0;

            int index = 0;
            foreach (FrameworkElement item in items)
            {
                Thickness margin = item.Margin;
                Size desiredSize = item.DesiredSize;

                lineHeight = System.Math.Max(lineHeight, desiredSize.Height + margin.Vertical);
                lineWidth = lineWidth + desiredSize.Width + margin.Horizontal;

                // This is true on the last child of each line: with 3 per line, at indexes 2, 5
                // and 8.
                if (index % columnCount == columnCount - 1)
                {
                    maxHeight += lineHeight;
                    maxWidth = System.Math.Max(maxWidth, lineWidth);
                    lineHeight = 0;
                    lineWidth = 0;
                }

                index++;
            }

            // Adds the unfinished last line; when the count divides evenly, both line values are
            // already 0 and nothing changes.
            maxHeight += lineHeight;
            maxWidth = System.Math.Max(maxWidth, lineWidth);

            return new Size(maxWidth, maxHeight);
        }

        private static Size MeasureVertical(IEnumerable<FrameworkElement> items, Size innerSize)
        {
            Point innerLocation = Point.Empty;
            Size renderedSize = Size.Empty;

            foreach (FrameworkElement item in items)
            {
                Thickness margin = item.Margin;
                Size desiredSize = item.DesiredSize + margin;

                // Same rule as the horizontal measure: the first child of a column never wraps.
                if (innerLocation.Y != 0 && innerLocation.Y + desiredSize.Height > innerSize.Height)
                {
                    innerLocation.X = renderedSize.Width;
                    innerLocation.Y = desiredSize.Height;

                    renderedSize.Width = System.Math.Max(innerLocation.X + desiredSize.Width, renderedSize.Width);
                }
                else
                {
                    innerLocation.Y += desiredSize.Height;

                    renderedSize.Width = System.Math.Max(innerLocation.X + desiredSize.Width, renderedSize.Width);
                }

                renderedSize.Height = System.Math.Max(innerLocation.Y, renderedSize.Height);
                // Height is capped at the available height only when that height is finite; with
                // unbounded height, the full column height is kept.
                renderedSize.Height = !float.IsPositiveInfinity(innerSize.Height) ? System.Math.Min(innerSize.Height, renderedSize.Height) : renderedSize.Height;
            }

            return renderedSize;
        }

        /// <summary>
        /// Each column is as wide as its widest child plus margin and as tall as the sum of its
        /// children; the column widths add up, and the tallest column sets the height.
        /// </summary>
        private static Size MeasureVertical(IEnumerable<FrameworkElement> items, int rowCount)
        {
            float maxWidth = 0;
            float lineWidth = 0;
            float maxHeight = 0;
            float lineHeight = 0;

            int index = 0;
            foreach (FrameworkElement item in items)
            {
                Thickness margin = item.Margin;
                Size desiredSize = item.DesiredSize;

                lineWidth = System.Math.Max(desiredSize.Width + margin.Horizontal, lineWidth);
                lineHeight = lineHeight + desiredSize.Height + margin.Vertical;

                // True on the last child of each column, for example at indexes 1, 3 and 5 with
                // two per column.
                if (index % rowCount == rowCount - 1)
                {
                    maxWidth += lineWidth;
                    maxHeight = System.Math.Max(maxHeight, lineHeight);
                    lineWidth = 0;
                    lineHeight = 0;
                }

                index++;
            }

            maxWidth += lineWidth;
            maxHeight = System.Math.Max(maxHeight, lineHeight);

            return new Size(maxWidth, maxHeight);
        }
    }
}
