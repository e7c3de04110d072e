/*
 * Supplies the shared PaintBrushSettings.UpscalerList as the allowed values for a property and
 * fills it through SetUpscalerList. OnCorrect passes null through unchanged and first tries the
 * base correction. If the base throws, it adds the value to the list and accepts it, so values not
 * yet in the list still get through.
 */
using System.Collections;
using System.Reflection;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    internal class GenAIUpscalerValidationSetAttribute : ValidationSetAttribute
    {
        /// <summary>
        /// Replaces the contents in place, keeping the same list instance that OnGetItems returns.
        /// </summary>
        public static void SetUpscalerList(string[] items)
        {
            PaintBrushSettings.UpscalerList.Clear();
            for (int i = 0; i < items.Length; i++)
            {
                PaintBrushSettings.UpscalerList.Add(items[i]);
            }
        }

        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            return PaintBrushSettings.UpscalerList;
        }

        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            if (value == null)
                return null;

            try
            {
                return base.OnCorrect(instance, propertyInfo, value);
            }
            catch
            {
                PaintBrushSettings.UpscalerList.Add((string)value);
                return value;
            }
        }
    }
}
