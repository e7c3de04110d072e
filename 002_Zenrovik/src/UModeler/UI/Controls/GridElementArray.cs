/*
 * Holds the column or row definitions of a grid along one orientation and turns them into lengths.
 * Children feed their desired sizes through DistributeAuto and DistributeStar, and each call can
 * only grow an element's DesiredLength. Arrange then gives out a total length in three passes:
 * pixel and auto elements take their desired length, star elements share what is left by weight,
 * and all ranges are finally laid out in order. A child's span is read from the Grid column or row
 * attached properties, depending on orientation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.UI.Data;
using UnityEngine;

namespace Zenrovik.UModeler.UI.Controls
{
    sealed class GridElementArray : IEnumerable<GridElement>
    {
        private readonly GridElement[] gridElements;
        private readonly Orientation orientation;
        private float measuredLength;

        private GridElementArray(GridElement[] gridElements, Orientation orientation)
        {
            this.gridElements = gridElements;
            this.orientation = orientation;

            foreach (var gridElement in gridElements)
            {
                // Pixel elements start at their fixed value; auto and star elements start at zero,
                // so the distribute passes can only raise them.
                gridElement.DesiredLength = gridElement.Type == GridLengthType.Pixel ? gridElement.Value : 0;
            }
        }

        public IEnumerable<GridElement> GetGridElements(FrameworkElement frameworkElement)
        {
            var index = this.GetIndex(frameworkElement);
            var IndexSpan = this.GetIndexSpan(frameworkElement);

            // Clamps the start to the array length, so an index past the end yields nothing
            // instead of throwing.
            var begin = Math.Min(this.gridElements.Length, index);
            var count = this.gridElements.Length;
            // A span of int.MaxValue means "to the end". Otherwise the end is start plus span,
            // capped at the count. For example, with 3 elements, index 1 and span 5, the iterator
            // yields elements 1 and 2.
            var end = IndexSpan == int.MaxValue ? int.MaxValue : begin + IndexSpan;

            // This is a lazy iterator, so every foreach over the result walks the array again.
            for (int i = begin, last = Math.Min(count, end); i < last; i++)
            {
                yield return this.gridElements[i];
            }
        }

        public static GridElementArray Create(GridElementCollection elementCollection, Orientation orientation)
        {
            // An empty definition list becomes a single star of weight 1, so a grid without
            // definitions still has one element that fills the space.
            var gridElements = elementCollection.Count == 0
                ? new GridElement[] { new GridElement(GridLengthType.Star, 1f) }
                : elementCollection.ToArray();

            var gridElementArray = new GridElementArray(gridElements, orientation);

            return gridElementArray;
        }

        public void Initialize(IEnumerable<FrameworkElement> frameworkElements, float availableLength)
        {
            this.measuredLength = availableLength;
        }

        public void DistributeAuto(FrameworkElement frameworkElement, float availableLength)
        {
            var gridElements = this.GetGridElements(frameworkElement);

            int autoCount = 0;
            float starLength = 0;

            foreach (var item in gridElements)
            {
                if (item.Type == GridLengthType.Pixel)
                {
                    // Fixed pixel sizes in the span are taken from the child's desired length
                    // first; what remains is shared among the auto elements.
                    availableLength -= item.Value;
                }
                else if (item.Type == GridLengthType.Auto)
                {
                    autoCount += 1;
                }
                else
                {
                    starLength += item.Value;
                }
            }

            // Auto elements grow only when the span has no star. A star would take up the extra
            // length in DistributeStar.
            if (starLength == 0f)
            {
                foreach (var gridElement in gridElements)
                {
                    if (gridElement.Type == GridLengthType.Auto)
                    {
                        // An equal share for each auto element, kept only if larger. For example,
                        // a desired length of 150 over Pixel 50 plus two autos gives each auto at
                        // least 50. With no auto elements nothing is assigned.
                        gridElement.DesiredLength = Math.Max(gridElement.DesiredLength, availableLength / autoCount);
                    }
                }
            }
        }

        public void DistributeStar(FrameworkElement frameworkElement, float availableLength)
        {
            var gridElements = this.GetGridElements(frameworkElement);

            float starLength = 0;

            foreach (var item in gridElements)
            {
                if (item.Type == GridLengthType.Pixel)
                {
                    availableLength -= item.Value;
                }
                else if (item.Type == GridLengthType.Auto)
                {
                    // Auto elements count at their current DesiredLength, which is why
                    // DistributeAuto must run before this pass.
                    availableLength -= (item.DesiredLength);
                }
                else
                {
                    starLength += item.Value;
                }
            }

            if (starLength > 0)
            {
                foreach (var gridElement in gridElements)
                {
                    if (gridElement.Type == GridLengthType.Star)
                    {
                        // Share by star weight, grow only. For example, 300 desired, Pixel 100,
                        // stars of weight 1 and 3: 200 is left, giving 50 and 150.
                        gridElement.DesiredLength = Math.Max(gridElement.DesiredLength, availableLength * (gridElement.Value / starLength));
                    }
                }
            }
        }

        public void Arrange(float totalLength)
        {
            float availableLength = totalLength;
            for (int i = 0; i < this.gridElements.Length; i++)
            {
                var gridElement = this.gridElements[i];
                if (gridElement.Type != GridLengthType.Star)
                {
                    // Non-star elements get their desired length, limited by what is left. Later
                    // ones shrink once the total runs out, and the remaining length never drops
                    // below zero.
                    var value = Math.Min(gridElement.DesiredLength, availableLength);

                    availableLength = Math.Max(0f, availableLength - value);

                    gridElement.Range = new RangeFloat(0f, value);
                }
            }

            float starValueLength = 0;
            var starList = new List<GridElement>(this.gridElements.Length);
            for (int i = 0; i < this.gridElements.Length; i++)
            {
                var gridElement = this.gridElements[i];
                if (gridElement.Type == GridLengthType.Star)
                {
                    starValueLength += gridElement.Value;
                    starList.Add(gridElement);
                }
            }

            var remainder = availableLength;
            for (int i = 0; i < starList.Count; i++)
            {
                var gridElement = starList[i];
                if (i == starList.Count - 1)
                {
                    // The last star takes whatever the floored shares left over, so the star
                    // lengths add up exactly to the space that was left. For example, 101 over two
                    // equal stars gives 50 and 51.
                    gridElement.Range = new RangeFloat(0, remainder);
                }
                else
                {
                    // Each star except the last takes the floor of its weighted share.
                    var value = Mathf.Floor(availableLength * (gridElement.Value / starValueLength));

                    remainder -= value;

                    gridElement.Range = new RangeFloat(0f, value);
                }
            }

            float begin = 0;
            for (int i = 0; i < this.gridElements.Length; i++)
            {
                var gridElement = this.gridElements[i];

                // Builds each final range from a running start and the length worked out above;
                // the next element starts at this range's End.
                var range = new RangeFloat(begin, gridElement.Range.Length);
                begin = range.End;

                gridElement.Range = range;
                gridElement.ActualLength = range.Length;
            }

            this.ArrangedLength = totalLength;
        }

        public int Count
        {
            get => this.gridElements.Length;
        }

        public float MeasuredLength
        {
            get => this.measuredLength;
        }

        public float ArrangedLength { get; set; }

        public GridElement this[int index]
        {
            get => this.gridElements[index];
        }

        internal void Update(GridElement prev, GridElement next)
        {
            var length = this.gridElements.Where(item => item.Type == GridLengthType.Star).Select(item => item.Range.Length).Sum();

            // Rewrites the two elements' Value as their fraction of the total length across every
            // star range. For example, star ranges of 300 and 100 give 0.75 and 0.25.
            prev.Value = prev.Range.Length / length;
            next.Value = next.Range.Length / length;
        }

        private int GetIndex(FrameworkElement frameworkElement)
        {
            if (this.orientation == Orientation.Horizontal)
            {
                return Grid.GetColumn(frameworkElement);
            }
            else
            {
                return Grid.GetRow(frameworkElement);
            }
        }

        private int GetIndexSpan(FrameworkElement frameworkElement)
        {
            if (this.orientation == Orientation.Horizontal)
            {
                return Grid.GetColumnSpan(frameworkElement);
            }
            else
            {
                return Grid.GetRowSpan(frameworkElement);
            }
        }

        private float GetDesiredLength(FrameworkElement frameworkElement)
        {
            if (this.orientation == Orientation.Horizontal)
            {
                return frameworkElement.MeasuredWidth;
            }
            else
            {
                return frameworkElement.MeasuredHeight;
            }
        }

        IEnumerator<GridElement> IEnumerable<GridElement>.GetEnumerator()
        {
            foreach (var item in this.gridElements)
            {
                yield return item;
            }
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            foreach (var item in this.gridElements)
            {
                yield return item;
            }
        }
    }
}
