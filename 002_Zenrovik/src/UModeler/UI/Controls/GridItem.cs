/*
 * Wraps one child of a Grid and decides how it is measured and how its desired size feeds into the
 * grid's column and row arrays. Once the grid has loaded, the child's column and row types are
 * derived from the elements it spans and are kept current through the child's PropertyChanged
 * event. Measure limits the child by those types. DistributeAuto and DistributeStar then pass the
 * child's desired size plus margin to both arrays. Dispose drops every subscription the item made.
 */
using System;
using System.Linq;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Controls.Extensions;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    class GridItem : IDisposable
    {
        /// <summary>
        /// Group table indexed by the integer values of the column type and the row type;
        /// UpdateGroup also derives the group with a switch.
        /// </summary>
        private static readonly int[,] groups = new[,]
        {
            { 0, 0, 3 },
            { 0, 0, 1 },
            { 2, 2, 3 }
        };

        private readonly Grid grid;
        private readonly FrameworkElement frameworkElement;

        private GridLengthType columnType;
        private GridLengthType rowType;

        private int group;

        public GridItem(Grid grid, FrameworkElement frameworkElement)
        {
            this.grid = grid;
            this.frameworkElement = frameworkElement;

            // Types are not computed here. They wait for Loaded, when the grid's column and row
            // arrays are read.
            this.grid.Loaded += this.Grid_Loaded;
            this.grid.Unloaded += this.Grid_Unloaded;
        }

        public void Dispose()
        {
            this.grid.Loaded -= this.Grid_Loaded;
            this.grid.Unloaded -= this.Grid_Unloaded;
            this.frameworkElement.PropertyChanged -= this.FrameworkElement_PropertyChanged;
        }

        public void Measure(Size availableSize)
        {
            var frameworkElement = this.frameworkElement;

            var margin = frameworkElement.Margin;

            // The margin is subtracted before the type-based limit, so the child is measured with
            // its content area only.
            var width = this.GetAvailableWidth(availableSize.Width - margin.Horizontal);
            var height = this.GetAvailableHeight(availableSize.Height - margin.Vertical);

            var measureSize = new Size(width, height);

            frameworkElement.Measure(measureSize);
        }

        public void DistributeAuto()
        {
            var columnArray = this.grid.ColumnArray;
            var rowArray = this.grid.RowArray;

            // Margin is added back, so the grid sets aside room for the child's outer edges.
            var desiredSize = this.frameworkElement.DesiredSize + this.frameworkElement.Margin;

            columnArray.DistributeAuto(this.frameworkElement, desiredSize.Width);
            rowArray.DistributeAuto(this.frameworkElement, desiredSize.Height);
        }

        public void DistributeStar()
        {
            var columnArray = this.grid.ColumnArray;
            var rowArray = this.grid.RowArray;

            var desiredSize = this.frameworkElement.DesiredSize + this.frameworkElement.Margin;

            columnArray.DistributeStar(this.frameworkElement, desiredSize.Width);
            rowArray.DistributeStar(this.frameworkElement, desiredSize.Height);
        }

        public bool CanMeasure
        {
            get
            {
                return this.frameworkElement.CanMeasure();
            }
        }

        public Size DesiredSize
        {
            get { return this.frameworkElement.DesiredSize; }
        }

        public GridLengthType ColumnType
        {
            get { return this.columnType; }
        }

        public GridLengthType RowType
        {
            get { return this.rowType; }
        }

        public int Group
        {
            get { return this.group; }
        }

        private void FrameworkElement_PropertyChanged(object sender, UIElementPropertyChangedEventArgs e)
        {
            if (e.Property == Grid.ColumnProperty || e.Property == Grid.ColumnSpanProperty)
            {
                this.UpdateColumnType();
            }
            else if (e.Property == Grid.RowProperty || e.Property == Grid.RowSpanProperty)
            {
                this.UpdateRowType();
            }
        }

        private void Grid_Loaded(object sender, UIElementEventArgs args)
        {
            this.UpdateColumnType();
            this.UpdateRowType();

            // PropertyChanged is subscribed on Loaded and dropped on Unloaded, so the types are
            // tracked only while the grid is loaded.
            this.frameworkElement.PropertyChanged += this.FrameworkElement_PropertyChanged;
        }

        private void Grid_Unloaded(object sender, UIElementEventArgs args)
        {
            this.frameworkElement.PropertyChanged -= this.FrameworkElement_PropertyChanged;
        }

        private float GetAvailableWidth(float availableWidth)
        {
            var columnArray = this.grid.ColumnArray;
            var gridElements = columnArray.GetGridElements(this.frameworkElement);

            if (this.columnType == GridLengthType.Pixel)
            {
                // A pixel-typed span is limited to the sum of its pixel values, whatever width is
                // available.
                return gridElements.Where(item => item.Type == GridLengthType.Pixel).Sum(item => item.Value);
            }
            else if (this.columnType == GridLengthType.Auto)
            {
                // An auto span is measured without a limit, so the child reports its natural size.
                return float.PositiveInfinity;
            }
            else if (this.columnType == GridLengthType.Star)
            {
                // Sums the Value of every non-star element across the whole array, not just the
                // span.
                var pixelLength = columnArray.Where(item => item.Type != GridLengthType.Star).Sum(item => item.Value);
                var starValueLength = columnArray.Where(item => item.Type == GridLengthType.Star).Sum(item => item.Value);
                // A span with no elements falls back to the total star weight, which makes the
                // ratio 1.
                var starSumValueLength = gridElements.Any()
                    ? gridElements.Where(item => item.Type == GridLengthType.Star).Sum(item => item.Value)
                    : starValueLength;

                // The width left after non-star values, scaled by the span's share of star weight.
                // For example, 500 available with Pixel 100 and stars 1 and 3, for a child in the
                // weight-3 column, gives (500-100)*(3/4) = 300.
                return (availableWidth - pixelLength) * (starSumValueLength / starValueLength);
            }
            else
            {
                return availableWidth;
            }
        }

        private float GetAvailableHeight(float availableHeight)
        {
            var rowArray = this.grid.RowArray;
            var gridElements = rowArray.GetGridElements(this.frameworkElement);

            if (this.rowType == GridLengthType.Pixel)
            {
                return gridElements.Where(item => item.Type == GridLengthType.Pixel).Sum(item => item.Value);
            }
            else if (this.rowType == GridLengthType.Auto)
            {
                return float.PositiveInfinity;
            }
            else if (this.rowType == GridLengthType.Star)
            {
                var pixelLength = rowArray.Where(item => item.Type != GridLengthType.Star).Sum(item => item.Value);
                var starValueLength = rowArray.Where(item => item.Type == GridLengthType.Star).Sum(item => item.Value);
                var starSumValueLength = gridElements.Any()
                    ? gridElements.Where(item => item.Type == GridLengthType.Star).Sum(item => item.Value)
                    : starValueLength;

                return (availableHeight - pixelLength) * (starSumValueLength / starValueLength);
            }
            else
            {
                return availableHeight;
            }
        }

        private void UpdateColumnType()
        {
            var gridElements = this.grid.ColumnArray.GetGridElements(this.frameworkElement);
            if (gridElements.Any())
            {
                // The type with the highest integer value among the spanned elements wins.
                this.columnType = (GridLengthType)gridElements.Max(item => (int)item.Type);
            }
            else
            {
                // A child whose column lies outside the definitions is logged and treated as star.
                Debug.LogWarning($"can not find column '{Grid.GetColumn(this.frameworkElement)}': '{this.frameworkElement}', '{this.frameworkElement.DataContext}'");
                this.columnType = GridLengthType.Star;
            }

            this.UpdateGroup();
        }

        private void UpdateRowType()
        {
            var gridElements = this.grid.RowArray.GetGridElements(this.frameworkElement);
            if (gridElements.Any())
            {
                this.rowType = (GridLengthType)gridElements.Max(item => (int)item.Type);
            }
            else
            {
                Debug.LogWarning($"can not find row '{ Grid.GetRow(this.frameworkElement) }': '{ this.frameworkElement }', '{ this.frameworkElement.DataContext }'");
                this.rowType = GridLengthType.Star;
            }

            this.UpdateGroup();
        }

        private void UpdateGroup()
        {
            // Reads the table's value first, so the switch result below can be checked against it.
            var prev = groups[(int)this.columnType, (int)this.rowType];

            if (this.columnType == GridLengthType.Pixel)
            {
                switch (this.rowType)
                {
                    case GridLengthType.Pixel:
                    case GridLengthType.Auto:
                        this.group = 0;
                        break;

                    case GridLengthType.Star:
                        this.group = 3;
                        break;
                }
            }
            else if (this.columnType == GridLengthType.Auto)
            {
                switch (this.rowType)
                {
                    case GridLengthType.Pixel:
                    case GridLengthType.Auto:
                        this.group = 0;
                        break;

                    case GridLengthType.Star:
                        this.group = 1;
                        break;
                }
            }
            else if (this.columnType == GridLengthType.Star)
            {
                switch (this.rowType)
                {
                    case GridLengthType.Pixel:
                    case GridLengthType.Auto:
                        this.group = 2;
                        break;

                    case GridLengthType.Star:
                        this.group = 3;
                        break;
                }
            }

            // If the switch and the table disagree, an exception is thrown; otherwise the table's
            // value is the one kept.
            if (this.group != prev)
            {
                throw new Exception("123123123");
            }
            this.group = prev;
        }
    }
}
