/*
 * Turns an enum value into a boolean by comparing it with a configured enum value, with optional
 * inversion. It works one way only.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class EnumToBooleanConverter<T> : IValueConverter where T : Enum
    {
        public Object Convert(Object value, Type targetType)
        {
            if (value is T e)
            {
                // Object.Equals boxes both values, so it is true only for the same enum type and
                // value.
                var result = Object.Equals(e, Value);
                if (this.Inverse)
                {
                    return !result;
                }

                return result;
            }

            // A value that is not of type T gives false even when Inverse is set.
            return false;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }

        public T Value { get; set; }
        public bool Inverse { get; set; }
    }
}
