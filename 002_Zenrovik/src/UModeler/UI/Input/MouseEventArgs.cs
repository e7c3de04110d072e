/*
 * Carries one mouse event: its position, its movement delta or click count, and a state for each
 * button. Callers index the button states by button number, either directly or through the
 * MouseButtons enum cast to an integer. GetPoint turns the stored position into coordinates
 * relative to an element.
 */
namespace Zenrovik.UModeler.UI.Input
{
    using System;
    using Zenrovik.UModeler.UI.Controls;
    using Zenrovik.UModeler.UI.Data;

    public class MouseEventArgs : UIElementEventArgs
    {
        /// <summary>
        /// Indexed by button number, so a button number outside the array throws
        /// IndexOutOfRangeException, and a null array makes every query throw.
        /// </summary>
        private readonly MouseButtonState[] buttonStates;

        public Point Point { get; }
        public Point Delta { get; }
        public Int32 ClickCount { get; }

        /// <summary>
        /// Click count is 0 and Delta keeps its default value.
        /// </summary>
        public MouseEventArgs(Point point, MouseButtonState[] buttonStates)
            : this(point, buttonStates, 0)
        {
        }

        public MouseEventArgs(Point point, MouseButtonState[] buttonStates, Int32 clickCount)
        {
            this.Point = point;
            this.buttonStates = buttonStates;
            this.ClickCount = clickCount;
        }

        /// <summary>
        /// Constructor for movement events: it sets Delta and always sets ClickCount to 0.
        /// </summary>
        public MouseEventArgs(Point point, MouseButtonState[] buttonStates, Point delta)
        {
            this.Point = point;
            this.buttonStates = buttonStates;
            this.ClickCount = 0;
            this.Delta = delta;
        }

        /// <summary>
        /// With null it returns the stored point. Otherwise it subtracts the element's rendered
        /// location, so a point at (120, 40) over an element at (100, 30) gives (20, 10).
        /// </summary>
        public Point GetPoint(FrameworkElement frameworkElement)
        {
            if (frameworkElement == null)
            {
                return this.Point;
            }

            return this.Point - frameworkElement.RenderData.Location;
        }

        public Boolean IsPressed(MouseButtons button)
        {
            return this.IsPressed((Int32) button);
        }

        /// <summary>
        /// The state must be exactly Pressed, so any other state gives false.
        /// </summary>
        public Boolean IsPressed(Int32 button)
        {
            return this.buttonStates[button] == MouseButtonState.Pressed;
        }

        public Boolean IsReleased(MouseButtons button)
        {
            return this.IsReleased((Int32) button);
        }

        public Boolean IsReleased(Int32 button)
        {
            return this.buttonStates[button] == MouseButtonState.Released;
        }

        public MouseButtonState GetButtonState(Int32 button)
        {
            return this.buttonStates[button];
        }
    }
}
