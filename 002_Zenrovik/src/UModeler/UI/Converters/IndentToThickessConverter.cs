/*
 * Turns an integer depth into a left margin added to a base thickness. Non-integers pass through
 * unchanged.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class IndentToThickessConverter : IValueConverter
    {
        public Int32 Indent { get; set; }
        public Single IndentSize { get; set; } = 20;
        public Thickness BaseThickess { get; set; } = Thickness.Empty;

        public Object Convert(Object value, Type targetType)
        {
            if (value is Int32 n)
            {
                // With Indent 1 and IndentSize 20, n = 3 adds 40 to the left. An n below Indent
                // gives a negative left value.
                return this.BaseThickess + new Thickness((n - this.Indent) * this.IndentSize, 0, 0, 0);
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType)
        {
            throw new NotSupportedException();
        }
    }
}
