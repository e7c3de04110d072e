/*
 * Validation attribute whose allowed values are the sampler names in the shared
 * PaintBrushSettings.Samplers list, which SetSamplers empties and refills.
 */
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Zenrovik.UModeler.Models;

namespace Zenrovik.CyneZa.Runtime
{
    internal class GenAISamplerValidationSetAttribute : ValidationSetAttribute
    {
        public static void SetSamplers(string[] samples)
        {
            PaintBrushSettings.Samplers.Clear();
            for (int i = 0; i < samples.Length; i++)
            {
                PaintBrushSettings.Samplers.Add(samples[i]);
            }
        }

        protected override IEnumerable OnGetItems(object instance, string propertyName)
        {
            return PaintBrushSettings.Samplers;
        }

        /// <summary>
        /// If the base correction throws, the value is added to the sampler list and returned
        /// unchanged, so a new name becomes a valid choice from then on. A non-string value makes
        /// the cast throw.
        /// </summary>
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
                PaintBrushSettings.Samplers.Add((string)value);
                return value;
            }
        }
    }
}
