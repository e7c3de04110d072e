/*
 * Tests a bound value for equality with a configured Value, with optional inversion. It works one
 * way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ObjectComparisonToBooleanConverter : IValueConverter
    {
        public Object Value { get; set; }
        public Boolean Inverse { get; set; }

        public Object Convert(Object value, Type targetType)
        {
            if (this.Inverse)
            {
                // Object.Equals treats two nulls as equal, so a null Value matches a null input.
                return !Object.Equals(value, this.Value);
            }

            return Object.Equals(value, this.Value);
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
