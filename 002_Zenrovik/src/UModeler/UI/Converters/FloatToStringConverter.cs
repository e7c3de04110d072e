/*
 * Formats floats as text. Other values pass through unchanged, and it works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public class FloatToStringConverter : IValueConverter
    {
        public static FloatToStringConverter Default { get; } = new FloatToStringConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is Single single)
            {
                // ToString uses the current culture, so 1.5 becomes "1,5" under a culture that
                // uses a comma for decimals.
                return single.ToString();
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
