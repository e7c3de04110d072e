/*
 * Turns an integer into a boolean through a predicate, optionally inverted. Non-integers pass
 * through unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public class IntegerToBooleanConverter : IValueConverter
    {
        public static IntegerToBooleanConverter Default { get; } = new IntegerToBooleanConverter();
        public static IntegerToBooleanConverter DefaultInverse { get; } = new IntegerToBooleanConverter{ Inverse = true };

        public Boolean Inverse { get; set; }
        /// <summary>
        /// Fixed at construction. Only Inverse can change later.
        /// </summary>
        public Func<Int32, Boolean> Predicate { get; }

        /// <summary>
        /// Default rule: positive means true, so 0 and negatives give false.
        /// </summary>
        public IntegerToBooleanConverter()
            : this(i => i > 0)
        {
        }

        /// <summary>
        /// Null is rejected, so Convert never has to check for a missing predicate.
        /// </summary>
        public IntegerToBooleanConverter(Func<Int32, Boolean> predicate)
        {
            this.Predicate = predicate ?? throw new ArgumentNullException(nameof(predicate));
        }

        public Object Convert(Object value, Type targetType)
        {
            if (value is Int32 integer)
            {
                if (this.Inverse)
                {
                    return !this.Predicate(integer);
                }

                return this.Predicate(integer);
            }

            // Values that are not Int32, including long or boxed short, pass through unconverted.
            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
