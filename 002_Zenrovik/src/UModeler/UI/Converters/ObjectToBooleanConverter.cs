/*
 * Maps null to false and anything else to true, or the reverse when Inverse is set. It works one
 * way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ObjectToBooleanConverter : IValueConverter
    {
        public bool Inverse { get; set; }

        public static ObjectToBooleanConverter Default { get; } = new ObjectToBooleanConverter();
        public static ObjectToBooleanConverter DefaultInverse { get; } = new ObjectToBooleanConverter { Inverse = true };

        public Object Convert(Object value, Type targetType)
        {
            // With Inverse, null gives true.
            if (this.Inverse)
            {
                return value == null;
            }

            return value != null;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
