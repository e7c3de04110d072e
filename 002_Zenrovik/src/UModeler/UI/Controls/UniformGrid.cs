/*
 * Lays out child elements in a grid of equal cells. Measuring picks the grid's column and row
 * counts and sizes each cell to fit the largest child. Arranging reuses the column and row counts
 * stored by OnMeasure, so it depends on OnMeasure having run first. Orientation chooses whether
 * cells fill row by row or column by column.
 */
using System;
using System.Linq;
using Zenrovik.UModeler.UI.Controls.Extensions;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class UniformGrid : Panel {

        /// <summary>
        /// 列数。
        /// </summary>
        public int Columns
        {
            get { return (int)GetValue(ColumnsProperty); }
            set { SetValue(ColumnsProperty, value); }
        }

        /// <summary>
        /// 行数。
        /// </summary>
        public int Rows
        {
            get { return (int)GetValue(RowsProperty); }
            set { SetValue(RowsProperty, value); }
        }

        /// <summary>
        /// 配置方向。
        /// </summary>
        public Orientation Orientation
        {
            get { return (Orientation)GetValue(OrientationProperty); }
            set { SetValue(OrientationProperty, value); }
        }


        /// <summary>
        /// Columns and Rows have no default, so both start at 0, which asks GetActualCount to
        /// derive them.
        /// </summary>
        public static readonly UIElementProperty OrientationProperty = UIElementProperty.Register<UniformGrid, Orientation>(nameof(Orientation), Orientation.Horizontal);
        public static readonly UIElementProperty ColumnsProperty = UIElementProperty.Register<UniformGrid, int>(nameof(Columns));
        public static readonly UIElementProperty RowsProperty = UIElementProperty.Register<UniformGrid, int>(nameof(Rows));

        /// <summary>
        /// The grid is as large as the biggest child times the column and row counts, clamped to
        /// the available size when it is finite.
        /// </summary>
        protected override Size OnMeasure(Size availableSize)
        {
            // 子要素の全長を計算する
            base.OnMeasure(availableSize);

            var items = this.LayoutItems;

            var count = items.Count();
            var (columns, rows) = GetActualCount(Columns, Rows, count);

            var childMaximumSize = Size.Empty;

            // 置くするかもしれないので、子要素全体を measure する。
            foreach (var element in items) {
                // Each child is measured against the whole available size, not a cell, so its
                // desired size shows its natural extent.
                element.Measure(availableSize);
            }

            // Margin is added before taking the maximum, so a cell leaves room for the largest
            // child including its margin.
            foreach (var element in items) {
                var margin = element.Margin;
                var sizeToContent = element.DesiredSize + margin;
                childMaximumSize.Width = Math.Max(sizeToContent.Width, childMaximumSize.Width);
                childMaximumSize.Height = Math.Max(sizeToContent.Height, childMaximumSize.Height);
            }

            // Example: the largest child is 40 by 20 with margin in a 3 by 2 grid, giving 120 by
            // 40. With an available width of 100, the width is clamped to 100 and the height stays
            // 40.
            var actualSize = new Size(childMaximumSize.Width * columns, childMaximumSize.Height * rows);
            if (!Single.IsPositiveInfinity(availableSize.Width)) {
                actualSize.Width = Math.Min(actualSize.Width, availableSize.Width);
            }

            if (!Single.IsPositiveInfinity(availableSize.Height)) {
                actualSize.Height = Math.Min(actualSize.Height, availableSize.Height);
            }

            // Stored for OnArrange, which has no item count of its own to derive the grid from.
            this.actualColumns = columns;
            this.actualRows = rows;
            return actualSize;
        }

        protected override Size OnArrange(Size availableSize)
        {
            var actualSize = base.OnArrange(availableSize);
            var items = this.LayoutItems;

            var columns = this.actualColumns;
            var rows = this.actualRows;
            // Cells split the size given to arrange, not the measured maximum child size. For
            // example, 100 by 40 over 3 columns and 2 rows gives cells of about 33.3 by 20.
            var childSize = new Size(availableSize.Width / columns, availableSize.Height / rows);
            var orientation = Orientation;

            var index = 0;
            foreach (var element in items) {
                // Horizontal fills rows first and vertical fills columns first. With 3 columns,
                // index 5 lands at x 2, y 1. With 3 rows in vertical mode, it lands at x 1, y 2.
                var x = (orientation == Orientation.Horizontal) ? (index % columns) : (index / rows);
                var y = (orientation == Orientation.Horizontal) ? (index / columns) : (index % rows);
                var arrangeRect = new Rect(new Point(childSize.Width * x, childSize.Height * y), childSize);

                element.Arrange(arrangeRect);

                index++;
            }

            return actualSize;
        }

        /// <summary>
        /// A zero count means that side is derived from the item count.
        /// </summary>
        private static (int columns, int rows) GetActualCount(int columns, int rows, int count)
        {
            if (columns == 0 && rows == 0) {
                // With neither set, the grid is square. Five items give ceil(sqrt(5)) = 3, so a 3
                // by 3 grid.
                var side = (int)Math.Ceiling(Math.Sqrt(count));
                return (side, side);
            }

            if (columns == 0) {
                // Rows fixed: 5 items in 2 rows give ceil(2.5) = 3 columns.
                return ((int)Math.Ceiling((float)count / rows), rows);
            }

            // Any nonzero Columns wins even if Rows is also set: 5 items in 2 columns give 3 rows,
            // whatever Rows says.
            return (columns, (int)Math.Ceiling((float)count / columns));
        }

        private int actualColumns;
        private int actualRows;
    }
}
