/*
 * Wraps a string in a BuiltInIconPath. Other values pass through unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class StringToBuiltInIconPathConverter : IValueConverter
    {
        public static StringToBuiltInIconPathConverter Default { get; } = new StringToBuiltInIconPathConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is String str)
            {
                // Builds a new path object on every conversion, even for the same string.
                return new BuiltInIconPath(str);
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
