/*
 * Reports whether a SecureString holds any characters, optionally inverted. It works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using System.Security;
    using Zenrovik.UModeler.UI.Data;

    public sealed class SecureStringToBooleanConverter : IValueConverter
    {
        public Boolean Inverse { get; set; }

        public static SecureStringToBooleanConverter Default { get; } = new SecureStringToBooleanConverter();
        public static SecureStringToBooleanConverter DefaultInverse { get; } = new SecureStringToBooleanConverter { Inverse = true };

        public Object Convert(Object value, Type targetType)
        {
            // Only the length is read, never the contents. Null or a different type gives false.
            var result = value is SecureString sstr && sstr.Length > 0;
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
    }
}
