/*
 * Flips booleans in both directions, so it suits two-way bindings. Non-booleans pass through
 * unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class InverseBooleanConverter : IValueConverter
    {
        public static InverseBooleanConverter Default { get; } = new InverseBooleanConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is Boolean b)
            {
                return !b;
            }

            // Null and non-boolean values come back as they are, not as false.
            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            if (value is Boolean b)
            {
                return !b;
            }

            return value;
        }
    }
}
