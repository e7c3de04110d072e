/*
 * Formats a value with a fixed composite format string. It works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public class StringFormatterConverter : IValueConverter
    {
        public String Format { get; }

        public StringFormatterConverter()
            : this("{0}")
        {
        }

        /// <summary>
        /// Null is rejected, but the format is not checked, so a malformed format throws later from
        /// String.Format.
        /// </summary>
        public StringFormatterConverter(String format)
        {
            this.Format = format ?? throw new ArgumentNullException(nameof(format));
        }

        public Object Convert(Object value, Type targetType)
        {
            // With format "{0} px", 12 gives "12 px".
            return String.Format(this.Format, value);
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
