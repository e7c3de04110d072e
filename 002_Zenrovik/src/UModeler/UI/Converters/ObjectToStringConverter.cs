/*
 * Turns any value into text through composite formatting. It works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ObjectToStringConverter : IValueConverter
    {
        public static ObjectToStringConverter Default { get; } = new ObjectToStringConverter();

        public Object Convert(Object value, Type targetType)
        {
            // Null formats as an empty string instead of throwing.
            return String.Format("{0}", value);
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
