/*
 * Turns a Unity RangeInt into a RangeFloat with the same start and length. Other values pass
 * through unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;
    using UnityEngine;
    using Object = System.Object;
    using RangeInt = UnityEngine.RangeInt;

    public sealed class RangeIntToRangeFloatConverter : IValueConverter
    {
        public static RangeIntToRangeFloatConverter Default { get; } = new RangeIntToRangeFloatConverter();

        public Object Convert(Object value, Type targetType)
        {
            if (value is RangeInt rangeInt)
            {
                // Uses length, not end: start 2 and length 5 gives a RangeFloat built from 2 and
                // 5.
                return new RangeFloat(rangeInt.start, rangeInt.length);
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
