/*
 * Validation attribute whose allowed values are the ControlNet module names in the shared
 * PaintBrushSettings.ControlnetModulelList. As with the model list beside it, a name that is not
 * in the list yet is added to it and accepted.
 */
using System.Collections;
using System.Reflection;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    internal class GenAIControlnetModuleValidationSetAttribute : ValidationSetAttribute
    {
        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            return PaintBrushSettings.ControlnetModulelList;
        }

        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            if (value == null)
            {
                return null;
            }
            try
            {
                return base.OnCorrect(instance, propertyInfo, value);
            }
            catch
            {
                PaintBrushSettings.ControlnetModulelList.Add((string)value);
                return value;
            }
        }
    }
}
