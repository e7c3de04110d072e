/*
 * Wraps a color in a solid brush and reads the color back out. It falls back to white in both
 * directions.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ColorToBrushConverter : IValueConverter
    {
        public static ColorToBrushConverter Default { get; } = new ColorToBrushConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is Color c)
            {
                return SolidColorBrush.FromColor(c);
            }

            // Non-color input gives the white brush rather than passing through.
            return Brushes.White;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            if (value is SolidColorBrush brush)
            {
                return brush.Color;
            }

            // Only SolidColorBrush is understood. Any other brush or value gives white.
            return Colors.White;
        }
    }
}
