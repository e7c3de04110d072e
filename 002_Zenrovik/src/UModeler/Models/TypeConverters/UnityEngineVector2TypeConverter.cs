/*
 * Converts UnityEngine.Vector2 values to and from text of the form "x, y". Writing formats both
 * components with round-trip precision in the current culture. Reading splits the text on ',' and,
 * if that does not give two parts, on ", ". It then parses both parts and, on failure, retries
 * with '.' and ',' swapped to the given culture's decimal separator. Text with the wrong number of
 * parts or unparseable numbers returns Vector2.zero instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

namespace Zenrovik.UModeler.Models.TypeConverters
{
    /// <summary>
    /// Vector2 type converter
    /// </summary>
    [UMPropertyTypeConverter(typeof(Vector2))]
    class UnityEngineVector2TypeConverter : TypeConverter
    {
        /// <summary>
        /// Converts the given value object to the specified type, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="culture">A <see cref="T:System.Globalization.CultureInfo" />. If null is passed, the current culture is assumed.</param>
        /// <param name="value">The <see cref="T:System.Object" /> to convert.</param>
        /// <param name="destinationType">The <see cref="T:System.Type" /> to convert the <paramref name="value" /> parameter to.</param>
        /// <returns>
        /// An <see cref="T:System.Object" /> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.ArgumentNullException">The <paramref name="destinationType" /> parameter is null.</exception>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is Vector2 vec2)
            {
                // Under a '.' culture, new Vector2(0.25f, -1f) becomes "0.25, -1". The R format
                // lets each float parse back to the same value.
                return string.Format("{0:R}, {1:R}", vec2.x, vec2.y);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Returns whether this converter can convert an object of the given type to the type of this converter, using the specified context.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="sourceType">A <see cref="T:System.Type" /> that represents the type you want to convert from.</param>
        /// <returns>
        ///   <see langword="true" /> if this converter can perform the conversion; otherwise, <see langword="false" />.
        /// </returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof(string))
            {
                return true;
            }

            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given object to the type of this converter, using the specified context and culture information.
        /// </summary>
        /// <param name="context">An <see cref="T:System.ComponentModel.ITypeDescriptorContext" /> that provides a format context.</param>
        /// <param name="culture">The <see cref="T:System.Globalization.CultureInfo" /> to use as the current culture.</param>
        /// <param name="value">The <see cref="T:System.Object" /> to convert.</param>
        /// <returns>
        /// An <see cref="T:System.Object" /> that represents the converted value.
        /// </returns>
        /// <exception cref="T:System.NotSupportedException">The conversion cannot be performed.</exception>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var str = value as string;
            if (str != null)
            {
                // Both "0.25,-1" and "0.25, -1" give two parts; the parts are trimmed below.
                var components = str.Split(',');
                if (components.Length != 2)
                {
                    // Under a ',' culture, "0,25, -1" splits into three parts on ',' but into
                    // "0,25" and "-1" on ", ".
                    components = str.Split(new string[] { ", " }, StringSplitOptions.None);
                    if (components.Length != 2)
                    {
                        // A part count other than two is not reported; the zero vector is
                        // returned.
                        return Vector2.zero;
                    }
                }

                var valid = false;

                // The single & makes both TryParse calls run, so vx and vy are definitely assigned
                // and can be reused by the retry. These parses use the current culture.
                if (float.TryParse(components[0].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vx) &
                    float.TryParse(components[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vy))
                {
                    valid = true;
                }

                if (!valid)
                {
                    // If we can't convert the first time, try again with the culture's decimal separator
                    var vx_str = components[0].Trim();
                    var vy_str = components[1].Trim();

                    // The culture argument must be non-null from here on. Separators other than
                    // ',' and '.' leave both strings as they were.
                    var separator = culture.NumberFormat.NumberDecimalSeparator;
                    if (separator == ",")
                    {
                        vx_str = vx_str.Replace(".", ",");
                        vy_str = vy_str.Replace(".", ",");
                    } 
                    else if (separator == ".")
                    {
                        vx_str = vx_str.Replace(",", ".");
                        vy_str = vy_str.Replace(",", ".");
                    }

                    // The retry parses with the current culture again, and && stops at the first
                    // failure.
                    if (float.TryParse(vx_str, out vx) &&
                        float.TryParse(vy_str, out vy))
                    {
                        valid = true;
                    }
                }

                if (valid)
                {
                    return new Vector2(vx, vy);
                }

                // A component that fails both attempts gives Vector2.zero, which looks the same as
                // a real zero vector.
                return Vector2.zero;
            }

            // Non-string input is handed to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
