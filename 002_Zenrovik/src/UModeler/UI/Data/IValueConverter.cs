/*
 * Converts values to a target type and back again.
 */
using System;

namespace Zenrovik.UModeler.UI.Data
{
    public interface IValueConverter
    {
        object Convert(object value, Type targetType);

        object ConvertBack(object value, Type targetType);
    }
}
