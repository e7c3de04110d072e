/*
 * Converts UnityEngine.Vector3 values to and from text of the form "x, y, z". Writing uses
 * round-trip float formatting in the current culture. Reading splits the text into three parts and
 * parses each as a float; if that fails, it retries after swapping '.' and ',' to match the given
 * culture's decimal separator. Text that cannot be split into exactly three parseable numbers
 * returns Vector3.zero instead of throwing. The Vector2 and Quaternion converters follow the same
 * steps with two and four parts.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

namespace Zenrovik.UModeler.Models.TypeConverters
{
    /// <summary>
    /// Vector3 type converter
    /// </summary>
    [UMPropertyTypeConverter(typeof(Vector3))]
    class UnityEngineVector3TypeConverter : TypeConverter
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
            if (destinationType == typeof(string) && value is Vector3 vec3)
            {
                // The R format keeps enough digits for each float to parse back to the same value.
                // Because string.Format has no provider here, it uses the current culture: new
                // Vector3(1.5f, 2f, 3f) becomes "1.5, 2, 3" under a '.' culture and "1,5, 2, 3"
                // under a ',' culture.
                return string.Format("{0:R}, {1:R}, {2:R}", vec3.x, vec3.y, vec3.z);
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
            var strValue = value as string;
            if (strValue != null)
            {
                // A plain ',' split handles both "1.5,2,3" and "1.5, 2, 3"; the spaces are trimmed
                // later.
                var components = strValue.Split(',');
                if (components.Length != 3)
                {
                    // This retry covers commas used as decimal separators. "1,5, 2, 3" splits on
                    // ',' into four parts, but on ", " into "1,5", "2" and "3".
                    components = strValue.Split(new string[] { ", " }, StringSplitOptions.None);
                    if (components.Length != 3)
                    {
                        // A wrong part count is not treated as an error; the zero vector is
                        // returned.
                        return Vector3.zero;
                    }
                }

                var valid = false;

                // The single & runs all three TryParse calls, so vx, vy and vz are all definitely
                // assigned and the retry below can reuse them. These parses use the current
                // culture, not the culture argument.
                if (float.TryParse(components[0].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vx) &
                    float.TryParse(components[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vy) &
                    float.TryParse(components[2].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vz))
                {
                    valid = true;
                }

                if (!valid)
                {
                    // If we can't convert the first time, try again with the culture's decimal separator
                    var vx_str = components[0].Trim();
                    var vy_str = components[1].Trim();
                    var vz_str = components[2].Trim();

                    // The culture argument must be non-null from here on. If its separator is
                    // neither ',' nor '.', the trimmed strings are parsed again unchanged.
                    var separator = culture.NumberFormat.NumberDecimalSeparator;
                    if (separator == ",")
                    {
                        // For a ',' culture, "1.5" becomes "1,5".
                        vx_str = vx_str.Replace(".", ",");
                        vy_str = vy_str.Replace(".", ",");
                        vz_str = vz_str.Replace(".", ",");
                    } 
                    else if (separator == ".")
                    {
                        // For a '.' culture, "1,5" becomes "1.5".
                        vx_str = vx_str.Replace(",", ".");
                        vy_str = vy_str.Replace(",", ".");
                        vz_str = vz_str.Replace(",", ".");
                    }

                    // The rewritten strings are again parsed with the current culture. The &&
                    // chain stops at the first failure and leaves valid false.
                    if (float.TryParse(vx_str, out vx) &&
                        float.TryParse(vy_str, out vy) &&
                        float.TryParse(vz_str, out vz))
                    {
                        valid = true;
                    }
                }

                if (valid)
                {
                    return new Vector3(vx, vy, vz);
                }

                // Any component that still fails yields Vector3.zero, so unreadable input cannot
                // be told apart from a real zero vector.
                return Vector3.zero;
            }

            // Non-string input is passed to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
