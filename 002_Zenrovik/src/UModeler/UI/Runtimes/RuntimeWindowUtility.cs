/*
 * Works out the size and first position of runtime windows. MeasureSize raises a desired size to
 * the minimum width and height, logging a warning when it does. It then keeps or replaces each
 * axis with a default, depending on SizeToContent. GetStartupLocation either centres a window on
 * the application's screen rect, or fills in unset coordinates from a shared cascading position
 * that Reset returns to the origin.
 */
namespace Zenrovik.UModeler.UI.Runtimes
{
    using Data;
    using UnityEngine;

    internal static class RuntimeWindowUtility
    {
        private const float defaultWidth = 400;
        private const float defaultHeight = 300;
        private const float defaultWidthIncrement = 50;
        private const float defaultHeightIncrement = 50;
        private const float minWidth = 100;
        private const float minHeight = 50;

        /// <summary>
        /// Position given to the next manually placed window whose coordinate is unset. Each axis
        /// moves on by 50 whenever it is used, and all windows share it until Reset.
        /// </summary>
        private static Point defaultLocation = Point.Empty;

        public static void Reset()
        {
            defaultLocation = Point.Empty;
        }

        public static Size MeasureSize(Size desiredSize, SizeToContent sizeToContent)
        {
            var width = desiredSize.Width;
            var height = desiredSize.Height;

            if (width < RuntimeWindowUtility.minWidth)
            {
                Debug.LogWarning(string.Format("The window's width '{0}' is less than the minimum value '{1}'.", width, RuntimeWindowUtility.minWidth));

                width = RuntimeWindowUtility.minWidth;
            }

            if (height < RuntimeWindowUtility.minHeight)
            {
                Debug.LogWarning(string.Format("The window's height '{0}' is less than the minimum value '{1}'.", height, RuntimeWindowUtility.minHeight));

                height = RuntimeWindowUtility.minHeight;
            }

            // Manual ignores the desired size and returns 400 by 300. The other cases use the
            // clamped value only on the axes they name. Example: a desired 80 by 200 with
            // WidthAndHeight logs a width warning and returns 100 by 200.
            switch (sizeToContent)
            {
                case SizeToContent.Manual:
                {
                    return new Size(defaultWidth, defaultHeight);
                }
                case SizeToContent.Width:
                {
                    return new Size(width, defaultHeight);
                }
                case SizeToContent.Height:
                {
                    return new Size(defaultWidth, height);
                }
                case SizeToContent.WidthAndHeight:
                {
                    return new Size(width, height);
                }
                default:
                {
                    throw new System.ArgumentOutOfRangeException(nameof(sizeToContent));
                }
            }
        }

        public static Point GetStartupLocation(Point point, Size size, StartupLocation startupLocation)
        {
            if (startupLocation == StartupLocation.Manual)
            {
                // Positive infinity marks an unset coordinate. The first such window goes to (0,
                // 0) and the next to (50, 50). Each axis advances on its own, so a window with
                // only X unset moves only the X counter.
                if (float.IsPositiveInfinity(point.X))
                {
                    point.X = defaultLocation.X;

                    defaultLocation.X += defaultWidthIncrement;
                }

                if (float.IsPositiveInfinity(point.Y))
                {
                    point.Y = defaultLocation.Y;

                    defaultLocation.Y += defaultHeightIncrement;
                }
            }
            else
            {
                var rect = RuntimeApplication.Current.ScreenRect;
                var screenSize = rect.Size;
                // Any other StartupLocation centres the window. On a 1920 by 1080 screen, a 400 by
                // 300 window starts at (760, 390).
                var x = (screenSize.Width - size.Width) * 0.5f;
                var y = (screenSize.Height - size.Height) * 0.5f;

                point.X = x;
                point.Y = y;
            }

            return point;
        }
    }
}
