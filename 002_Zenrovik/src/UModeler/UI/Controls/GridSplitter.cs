/*
 * A control placed in a Grid column that resizes the neighbouring columns when dragged with the
 * left mouse button. Mouse down captures the mouse, records the press point, and copies the Range
 * of the previous column, its own column and the next column. Each mouse move takes the horizontal
 * offset from the press point and rebuilds all three ranges from those copies, so movements are
 * not added up. Dragging right shrinks the next column and widens the previous one, and dragging
 * left does the reverse. The shrinking column's MinLength limits the drag, and the splitter's own
 * column shifts without changing length. Mouse up releases the capture.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using System;
    using Zenrovik.UModeler.UI.Data;
    using Zenrovik.UModeler.UI.Input;
    using Zenrovik.UModeler.UI.Controls.Extensions;

    public class GridSplitter : Control
    {
        public static readonly UIElementProperty LengthProperty = UIElementProperty.Register<GridSplitter, float>(nameof(Length), 1, FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty OrientationProperty = UIElementProperty.Register<GridSplitter, Orientation>(nameof(Orientation), FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty VerticalContentAlignmentProperty = UIElementProperty.Register<GridSplitter, VerticalAlignment>(nameof(VerticalContentAlignment), VerticalAlignment.Center, FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty HorizontalContentAlignmentProperty = UIElementProperty.Register<GridSplitter, HorizontalAlignment>(nameof(HorizontalContentAlignment), HorizontalAlignment.Center, FrameworkElementPropertyFlags.Layout);

        
        /// <summary>
        /// Press position from GetPoint(null); every move is measured against this point.
        /// </summary>
        private Point downPoint;

        /// <summary>
        /// Set on each visual parent change; it is null when the parent is not a Grid, and dragging
        /// then does nothing.
        /// </summary>
        private Grid grid;
        private GridElement prev;
        private GridElement curr;
        private GridElement next;
        /// <summary>
        /// Ranges copied at mouse down, so every move works from the layout as it was when the drag
        /// began.
        /// </summary>
        private RangeFloat prevRange;
        private RangeFloat currRange;
        private RangeFloat nextRange;

        public float Length
        {
            get { return (float)this.GetValue(LengthProperty); }
            set { this.SetValue(LengthProperty, value); }
        }

        public VerticalAlignment VerticalContentAlignment
        {
            get { return (VerticalAlignment)this.GetValue(VerticalContentAlignmentProperty); }
            set { this.SetValue(VerticalContentAlignmentProperty, value); }
        }

        public HorizontalAlignment HorizontalContentAlignment
        {
            get { return (HorizontalAlignment)this.GetValue(HorizontalContentAlignmentProperty); }
            set { this.SetValue(HorizontalContentAlignmentProperty, value); }
        }

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        protected override void OnVisualParentChanged(FrameworkElement oldParent, FrameworkElement newParent)
        {
            base.OnVisualParentChanged(oldParent, newParent);

            this.grid = this.VisualParent as Grid;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);

            if (e.IsPressed(MouseButtons.Left))
            {
                // Only the column index is read, so neighbours are always columns, whatever
                // Orientation holds.
                int index = Grid.GetColumn(this);

                this.RenderContext.Capture(this);
                this.downPoint = e.GetPoint(null);

                if (this.grid != null)
                {
                    // The first column has no previous neighbour and the last has no next; either
                    // null makes OnMouseMove skip resizing.
                    if (index > 0)
                    {
                        this.prev = this.grid.Columns[index - 1];
                        this.prevRange = this.prev.Range;
                    }
                    else
                    {
                        this.prev = null;
                    }

                    this.curr = this.grid.Columns[index];
                    this.currRange = this.curr.Range;

                    if (index < (this.grid.Columns.Count - 1))
                    {
                        this.next = this.grid.Columns[index + 1];
                        this.nextRange = this.next.Range;
                    }
                    else
                    {
                        this.next = null;
                    }
                }
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            // Moves count only while the left button is held and this splitter still holds the
            // capture.
            if (e.IsPressed(MouseButtons.Left) && this.RenderContext?.CapturedElement == this)
            {
                if (this.grid != null)
                {
                    if (this.prev != null && this.next != null)
                    {
                        Point point = e.GetPoint(null) - this.downPoint;

                        if (point.X > 0)
                        {
                            // Example: next length 100, next MinLength 30, drag 90 right.
                            // clampedLength = max(10, 30) = 30, clampExcess = 20, offset = 70, so
                            // next becomes 30 long and previous grows by 70.
                            float clampedLength = this.nextRange.Length - point.X;

                            if (!float.IsPositiveInfinity(this.next.MinLength))
                            {
                                clampedLength = Math.Max(clampedLength, this.next.MinLength);
                            }

                            float clampExcess = clampedLength - (this.nextRange.Length - point.X);

                            float offset = point.X - clampExcess;

                            // Next and the splitter column move their start by offset, and
                            // previous grows by it, so the total span stays the same.
                            this.next.Range = new RangeFloat(this.nextRange.Start + offset, this.nextRange.Length - offset);
                            this.curr.Range = new RangeFloat(this.currRange.Start + offset, this.currRange.Length);
                            this.prev.Range = new RangeFloat(this.prev.Range.Start, this.prevRange.Length + offset);
                            this.grid.ColumnArray.Update(this.prev, next);
                        }
                        else if (point.X < 0)
                        {
                            // Example: previous length 80, previous MinLength 20, drag 70 left.
                            // clampedLength = max(10, 20) = 20, clampExcess = 10, offset = -60, so
                            // previous becomes 20 and next grows by 60.
                            float clampedLength = this.prevRange.Length + point.X;

                            if (!float.IsPositiveInfinity(this.prev.MinLength))
                            {
                                clampedLength = Math.Max(clampedLength, this.prev.MinLength);
                            }

                            float clampExcess = clampedLength - (this.prevRange.Length + point.X);

                            float offset = point.X + clampExcess;

                            this.prev.Range = new RangeFloat(this.prevRange.Start, this.prevRange.Length + offset);
                            this.curr.Range = new RangeFloat(this.currRange.Start + offset, this.currRange.Length);
                            this.next.Range = new RangeFloat(this.nextRange.Start + offset, this.nextRange.Length - offset);
                            this.grid.ColumnArray.Update(this.prev, next);
                        }

                        // A layout update is requested on every qualifying move, even when the
                        // horizontal offset is zero.
                        this.RenderContext?.UpdateLayout(this);
                    }
                }
            }
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);

            // Capture is released only when this splitter holds it, so another element's capture
            // is left alone.
            if (this.RenderContext.CapturedElement == this)
            {
                this.RenderContext.ReleaseCapture();
            }
        }

    }
}
