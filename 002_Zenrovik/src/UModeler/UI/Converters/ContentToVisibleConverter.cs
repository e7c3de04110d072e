/*
 * Decides whether content counts as present, optionally inverted. Strings must be non-empty, and
 * other values must be non-null.
 */
namespace Zenrovik.UModeler.UI.Converters
{
    using System;
    using Zenrovik.UModeler.UI.Data;

    public sealed class ContentToVisibleConverter : IValueConverter
    {
        public static ContentToVisibleConverter Default { get; } = new ContentToVisibleConverter();

        public Boolean Inverse { get; set; }

        public Object Convert(Object value, Type targetType)
        {
            // An empty string counts as absent, like null.
            if (value is String str)
            {
                if (this.Inverse)
                {
                    return String.IsNullOrEmpty(str);
                }

                return !String.IsNullOrEmpty(str);
            }

            // For non-strings only null counts as absent.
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
