/*
 * Lays out children in cells defined by the Columns and Rows collections, placing each one by its
 * attached Column, Row, ColumnSpan and RowSpan values. Every child added to Items gets a GridItem
 * wrapper held in a dictionary, and the definitions become GridElementArrays on load. Measuring
 * uses a cached, group-ordered list of measurable GridItems, which is dropped whenever attached
 * values, definitions or layout items change. A measure pass initializes every column and row,
 * measures the items, then distributes auto sizes before star sizes. Arrange re-divides an array
 * only when its cached length differs, then places each child over the cells it spans.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    public class Grid : Panel
    {
        /// <summary>
        /// Per-axis element arrays, built from Columns and Rows in OnLoaded and set to null in
        /// OnUnloaded.
        /// </summary>
        private GridElementArray columnArray;
        private GridElementArray rowArray;
        /// <summary>
        /// Cache behind MeasureItems. Null means it is rebuilt on the next access.
        /// </summary>
        private GridItem[] measureItems;
        private readonly GridElementCollection columns = new GridElementCollection();
        private readonly GridElementCollection rows = new GridElementCollection();
        /// <summary>
        /// One GridItem per FrameworkElement child, created and disposed in OnItemsChanged.
        /// </summary>
        private readonly Dictionary<FrameworkElement, GridItem> gridItemByElement = new Dictionary<FrameworkElement, GridItem>();

        /// <summary>
        /// Attached placement values. Changing any of them on a child whose visual parent is a Grid
        /// drops that grid's measure cache.
        /// </summary>
        public static readonly UIElementProperty ColumnProperty = UIElementProperty.RegisterAttached<Grid, int, FrameworkElement>(
            "GetColumn",
            ColumnPropertyChangedCallback);

        /// <summary>
        /// Spans default to 1, and the validate callback rejects zero or negative values. OnArrange
        /// treats int.MaxValue specially, so such a span reaches the last cell without overflowing.
        /// </summary>
        public static readonly UIElementProperty ColumnSpanProperty = UIElementProperty.RegisterAttached<Grid, int, FrameworkElement>(
            "GetColumnSpan",
            new UIElementPropertySettings<FrameworkElement, int>()
            {
                ChangedCallback = ColumnSpanPropertyChangedCallback,
                ValidateCallback = ColumnSpanPropertyValidateCallback,
                DefaultValue = 1,
            });

        public static readonly UIElementProperty RowProperty = UIElementProperty.RegisterAttached<Grid, int, FrameworkElement>(
            "GetRow",
            RowPropertyChangedCallback);

        public static readonly UIElementProperty RowSpanProperty = UIElementProperty.RegisterAttached<Grid, int, FrameworkElement>(
            "GetRowSpan",
            new UIElementPropertySettings<FrameworkElement, int>()
            {
                ChangedCallback = RowSpanPropertyChangedCallback,
                ValidateCallback = RowSpanPropertyValidateCallback,
                DefaultValue = 1,
            });

        public GridElementCollection Columns => columns;

        public GridElementCollection Rows => rows;

        internal GridElementArray ColumnArray => columnArray;

        internal GridElementArray RowArray => rowArray;

        /// <summary>
        /// Builds the list lazily, taking GridItems with Group 0 first, then 1, 2 and 3. Only items
        /// whose CanMeasure is true are included, and items with any other Group are left out.
        /// Rebuilding also zeroes both arrays' ArrangedLength, so the next OnArrange re-divides
        /// them.
        /// </summary>
        private GridItem[] MeasureItems
        {
            get
            {
                if (measureItems == null)
                {
                    List<GridItem> itemList = new List<GridItem>(this.Items.Count);
                    for (int group = 0; group < 4; ++group)
                    {
                        foreach (GridItem item in gridItemByElement.Values)
                        {
                            if (item.Group == group && item.CanMeasure)
                            {
                                itemList.Add(item);
                            }
                        }
                    }

                    measureItems = itemList.ToArray();
                    rowArray.ArrangedLength = 0.0f;
                    columnArray.ArrangedLength = 0.0f;
                }

                return measureItems;
            }
        }

        public Grid()
        {
            columns.CollectionChanged += this.Columns_CollectionChanged;
            rows.CollectionChanged += this.Rows_CollectionChanged;
        }

        public static int GetColumn(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            return (int)frameworkElement.GetValue(Grid.ColumnProperty);
        }

        public static void SetColumn(FrameworkElement frameworkElement, int value)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            frameworkElement.SetValue(Grid.ColumnProperty, value);
        }

        public static int GetColumnSpan(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            return (int)frameworkElement.GetValue(Grid.ColumnSpanProperty);
        }

        public static void SetColumnSpan(FrameworkElement frameworkElement, int value)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            frameworkElement.SetValue(Grid.ColumnSpanProperty, value);
        }

        public static int GetRow(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            return (int)frameworkElement.GetValue(Grid.RowProperty);
        }

        public static void SetRow(FrameworkElement frameworkElement, int value)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            frameworkElement.SetValue(Grid.RowProperty, value);
        }

        public static int GetRowSpan(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            return (int)frameworkElement.GetValue(Grid.RowSpanProperty);
        }

        public static void SetRowSpan(FrameworkElement frameworkElement, int value)
        {
            if (frameworkElement == null)
            {
                throw new ArgumentNullException(nameof(frameworkElement));
            }

            frameworkElement.SetValue(Grid.RowSpanProperty, value);
        }

        protected override void OnLayoutItemsChanged()
        {
            base.OnLayoutItemsChanged();
            // Any change to the layout items invalidates the measure cache.
            measureItems = null;
        }

        /// <summary>
        /// Returns the sum of desired column lengths by the sum of desired row lengths. Auto sizes
        /// are distributed for all items before any star sizes are distributed.
        /// </summary>
        protected override Size OnMeasure(Size availableSize)
        {
            base.OnMeasure(availableSize);

            FrameworkElement[] layoutItems = this.LayoutItems;

            bool isWidthUpdated = false;
            bool isHeightUpdated = false;

            GridElementArray columnArray = this.columnArray;
            GridElementArray rowArray = this.rowArray;
            GridItem[] items = this.MeasureItems;
            foreach (var item in columnArray)
            {
                item.Initialize();
            }

            foreach (var item in rowArray)
            {
                item.Initialize();
            }

            foreach (var item in items)
            {
                // The desired size is captured before measuring to detect whether any item changed
                // width or height in this pass.
                Size desiredSize = item.DesiredSize;
                item.Measure(availableSize);

                if (desiredSize.Width != item.DesiredSize.Width)
                {
                    isWidthUpdated = true;
                }

                if (desiredSize.Height != item.DesiredSize.Height)
                {
                    isHeightUpdated = true;
                }
            }

            foreach (var item in items)
            {
                item.DistributeAuto();
            }

            foreach (var item in items)
            {
                item.DistributeStar();
            }

            // Example: an item whose desired width goes from 40 to 60 sets ArrangedLength to 0.
            // OnArrange then no longer finds it equal to a non-zero actual width and re-divides
            // the columns.
            if (isWidthUpdated)
            {
                columnArray.ArrangedLength = 0.0f;
            }

            if (isHeightUpdated)
            {
                rowArray.ArrangedLength = 0.0f;
            }

            // Example: columns desiring 50 and 30, with three rows desiring 20 each, give a
            // desired size of 80 by 60.
            return new Size(
                columnArray.Sum(item => item.DesiredLength),
                rowArray.Sum(item => item.DesiredLength));
        }

        /// <summary>
        /// Takes the size from the base arrange, re-divides the arrays only when needed, then
        /// places each child.
        /// </summary>
        protected override Size OnArrange(Size availableSize)
        {
            Size result = base.OnArrange(availableSize);

            FrameworkElement[] items = this.LayoutItems;
            Size actualSize = result;

            GridElementArray columnArray = this.columnArray;
            GridElementArray rowArray = this.rowArray;
            // ArrangedLength is the size each array was last divided for. MeasureItems and
            // OnMeasure zero it to force a redo.
            if (this.columnArray.ArrangedLength != actualSize.Width)
            {
                this.columnArray.Arrange(actualSize.Width);
            }

            if (this.rowArray.ArrangedLength != actualSize.Height)
            {
                this.rowArray.Arrange(actualSize.Height);
            }

            foreach (FrameworkElement item in items)
            {
                int columnSpan = Grid.GetColumnSpan(item);
                int rowSpan = Grid.GetRowSpan(item);

                // An out-of-range start is clamped to the last column, and the end is capped at
                // the column count. For int.MaxValue the addition is skipped, so start + span
                // cannot overflow. Example: with 3 columns, Column 5 and ColumnSpan 2 give startX
                // 2 and endX min(3, 4) = 3, so the child fills only the last column.
                int startX = Math.Min(columnArray.Count - 1, Grid.GetColumn(item));
                int endX = Math.Min(
                    columnArray.Count,
                    columnSpan == int.MaxValue ? int.MaxValue : (startX + columnSpan));

                int startY = Math.Min(rowArray.Count - 1, Grid.GetRow(item));
                int endY = Math.Min(
                    rowArray.Count,
                    rowSpan == int.MaxValue ? int.MaxValue : (startY + rowSpan));

                // The covered range keeps the first cell's start and adds each further cell's
                // length. Example: cells (0, 50) and (50, 30) with a span of 2 give (0, 80).
                RangeFloat rangeX = columnArray[startX].Range;
                for (int j = startX + 1; j < endX; ++j)
                {
                    rangeX = new RangeFloat(rangeX.Start, rangeX.Length + columnArray[j].Range.Length);
                }

                RangeFloat rangeY = rowArray[startY].Range;
                for (int j = startY + 1; j < endY; ++j)
                {
                    rangeY = new RangeFloat(rangeY.Start, rangeY.Length + rowArray[j].Range.Length);
                }

                Rect rect = new Rect(rangeX.Start, rangeY.Start, rangeX.Length, rangeY.Length);
                item.Arrange(rect);
            }

            return result;
        }

        protected override void OnLoaded(UIElementEventArgs e)
        {
            // The arrays are built before base.OnLoaded runs, so they exist if the base load leads
            // to a measure.
            this.columnArray = GridElementArray.Create(columns, Orientation.Horizontal);
            this.rowArray = GridElementArray.Create(rows, Orientation.Vertical);
            base.OnLoaded(e);
        }

        protected override void OnUnloaded(UIElementEventArgs e)
        {
            base.OnUnloaded(e);
            this.columnArray = null;
            this.rowArray = null;
        }

        /// <summary>
        /// Keeps gridItemByElement in step with Items. Only FrameworkElement children get a
        /// GridItem, because OfType skips the others. Adding the same element twice throws from
        /// Dictionary.Add, removing one without an entry throws KeyNotFoundException, and any
        /// action other than Add, Remove or Reset throws NotImplementedException.
        /// </summary>
        protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnItemsChanged(e);

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (FrameworkElement item in e.NewItems.OfType<FrameworkElement>())
                    {
                        GridItem gridItem = new GridItem(this, item);
                        this.gridItemByElement.Add(item, gridItem);
                    }
                    break;

                case NotifyCollectionChangedAction.Remove:
                    foreach (FrameworkElement item in e.OldItems.OfType<FrameworkElement>())
                    {
                        this.gridItemByElement[item].Dispose();
                        this.gridItemByElement.Remove(item);
                    }
                    break;

                case NotifyCollectionChangedAction.Reset:
                    // A Reset event carries no list of removed items, so every wrapper in the
                    // dictionary is disposed instead.
                    foreach (GridItem gridItem in this.gridItemByElement.Values)
                    {
                        gridItem.Dispose();
                    }
                    this.gridItemByElement.Clear();
                    break;

                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Drops the cache only when the element's visual parent is a Grid. An element hosted
        /// elsewhere just keeps the value.
        /// </summary>
        private static void ColumnPropertyChangedCallback(
            FrameworkElement frameworkElement,
            int oldValue,
            int newValue)
        {
            if(frameworkElement.VisualParent is Grid grid)
            {
                grid.measureItems = null;
            }
        }

        private static void ColumnSpanPropertyChangedCallback(
            FrameworkElement frameworkElement,
            int oldValue,
            int newValue)
        {
            if (frameworkElement.VisualParent is Grid grid)
            {
                grid.measureItems = null;
            }
        }

        private static void ColumnSpanPropertyValidateCallback(
            UIElement element,
            int value)
        {
            if (value <= 0)
            {
                throw new ArgumentException("column span must be greater than zero.");
            }
        }

        private static void RowPropertyChangedCallback(
            FrameworkElement frameworkElement,
            int oldValue,
            int newValue)
        {
            if (frameworkElement.VisualParent is Grid grid)
            {
                grid.measureItems = null;
            }
        }

        private static void RowSpanPropertyChangedCallback(
            FrameworkElement frameworkElement,
            int oldValue,
            int newValue)
        {
            if (frameworkElement.VisualParent is Grid grid)
            {
                grid.measureItems = null;
            }
        }

        private static void RowSpanPropertyValidateCallback(
            UIElement element,
            int value)
        {
            if (value <= 0)
            {
                throw new ArgumentException("row span must be greater than zero.");
            }
        }

        /// <summary>
        /// Any change to the column or row definitions drops the measure cache. Its rebuild also
        /// zeroes both ArrangedLengths.
        /// </summary>
        private void Columns_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            measureItems = null;
        }

        private void Rows_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            measureItems = null;
        }
    }
}
