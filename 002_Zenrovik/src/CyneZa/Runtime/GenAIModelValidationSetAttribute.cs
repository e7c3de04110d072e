/*
 * Supplies a validated property's allowed choices from the shared PaintBrushSettings.Models list,
 * which SetModels replaces wholesale. If the base correction throws for a non-null value, that
 * value is appended to the list and returned as is. Later lookups then offer it as a choice too.
 */
using System.Collections;
using System.Reflection;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.CyneZa.Runtime
{
    internal class GenAIModelValidationSetAttribute : ValidationSetAttribute
    {
        public static void SetModels(string[] models)
        {
            PaintBrushSettings.Models.Clear();
            for (int i = 0; i < models.Length; i++)
            {
                PaintBrushSettings.Models.Add(models[i]);
            }
        }
        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            return PaintBrushSettings.Models;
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
                PaintBrushSettings.Models.Add((string)value);
                return value;
            }
        }
    }


}
