/*
 * Turns the empty string into null and passes every other value through unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    internal class StringToObjectConverter : IValueConverter
    {
        public static StringToObjectConverter Default { get; } = new StringToObjectConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is String str)
            {
                // Only exactly empty strings become null, so whitespace is kept.
                if (str == String.Empty)
                {
                    return null;
                }
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
