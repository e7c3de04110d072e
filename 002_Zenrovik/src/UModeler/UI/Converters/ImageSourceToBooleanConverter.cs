/*
 * Reports whether an image source value is present, optionally inverted. Null and the empty string
 * count as absent.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ImageSourceToBooleanConverter : IValueConverter
    {
        public static ImageSourceToBooleanConverter Default { get; } = new ImageSourceToBooleanConverter();
        public static ImageSourceToBooleanConverter DefaultInverse { get; } = new ImageSourceToBooleanConverter { Inverse = true };

        public Object Convert(Object value, Type targetType)
        {
            var result = this.Get(value);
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

        /// <summary>
        /// Only the empty string is special among strings, so whitespace or any other text counts
        /// as present.
        /// </summary>
        private Boolean Get(Object value)
        {
            if (value is String str)
            {
                if (str == String.Empty)
                {
                    return false;
                }
            }

            return value != null;
        }
    }
}
