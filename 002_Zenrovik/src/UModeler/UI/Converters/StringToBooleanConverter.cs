/*
 * Reports whether a value is a non-empty string, optionally inverted. It works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class StringToBooleanConverter : IValueConverter
    {
        public static StringToBooleanConverter Default { get; } = new StringToBooleanConverter();
        public static StringToBooleanConverter DefaultInverse { get; } = new StringToBooleanConverter { Inverse = true };

        public Object Convert(Object value, Type targetType)
        {
            // Null, empty and non-string values are false, while whitespace counts as content: "
            // " gives true.
            var result = value is String str && !String.IsNullOrEmpty(str);
            if (this.Inverse)
            {
                return !result;
            }

            return result;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }

        public bool Inverse { get; set; }
    }
}
