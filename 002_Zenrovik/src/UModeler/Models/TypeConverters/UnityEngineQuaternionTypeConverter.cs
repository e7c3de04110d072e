/*
 * Converts UnityEngine.Quaternion values to and from text "x, y, z, w", with w last. Writing uses
 * round-trip float formatting in the current culture. Reading splits the text into four parts and
 * parses them; on failure it retries with '.' and ',' swapped to the given culture's decimal
 * separator. Input that does not yield four parseable numbers returns Quaternion.identity rather
 * than a zero quaternion. Parsed components are used as they are, with no normalization.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using UnityEngine;

namespace Zenrovik.UModeler.Models.TypeConverters
{
    /// <summary>
    /// Quaternion type converter
    /// </summary>
    [UMPropertyTypeConverter(typeof(Quaternion))]
    class UnityEngineQuaternionTypeConverter : TypeConverter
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
            if (destinationType == typeof(string) && value is Quaternion quat)
            {
                // Components are written in x, y, z, w order, so Quaternion.identity becomes "0,
                // 0, 0, 1".
                return string.Format("{0:R}, {1:R}, {2:R}, {3:R}", quat.x, quat.y, quat.z, quat.w);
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
                // Both "0, 0, 0, 1" and "0,0,0,1" give four parts here; surrounding spaces are
                // trimmed below.
                var components = strValue.Split(',');
                if (components.Length != 4)
                {
                    // This handles ',' decimals: "0,5, 0, 0, 1" has five parts when split on ','
                    // but four when split on ", ".
                    components = strValue.Split(new string[] { ", " }, StringSplitOptions.None);
                    if (components.Length != 4)
                    {
                        // A bad part count falls back to identity, the no-rotation value.
                        return Quaternion.identity;
                    }
                }

                var valid = false;

                // The non-short-circuit & runs all four parses, so vx through vw are definitely
                // assigned for the retry. These parses use the current culture.
                if (float.TryParse(components[0].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vx) &
                    float.TryParse(components[1].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vy) &
                    float.TryParse(components[2].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vz) &
                    float.TryParse(components[3].Trim(), NumberStyles.Float, CultureInfo.CurrentCulture, out float vw))
                {
                    valid = true;
                }

                if (!valid)
                {
                    // If we can't convert the first time, try again with the culture's decimal separator
                    var vx_str = components[0].Trim();
                    var vy_str = components[1].Trim();
                    var vz_str = components[2].Trim();
                    var vw_str = components[3].Trim();

                    // The culture argument must be non-null here. If its separator is neither ','
                    // nor '.', the retry parses the same trimmed strings again.
                    var separator = culture.NumberFormat.NumberDecimalSeparator;
                    if (separator == ",")
                    {
                        vx_str = vx_str.Replace(".", ",");
                        vy_str = vy_str.Replace(".", ",");
                        vz_str = vz_str.Replace(".", ",");
                        vw_str = vw_str.Replace(".", ",");
                    } 
                    else if (separator == ".")
                    {
                        vx_str = vx_str.Replace(",", ".");
                        vy_str = vy_str.Replace(",", ".");
                        vz_str = vz_str.Replace(",", ".");
                        vw_str = vw_str.Replace(",", ".");
                    }

                    // The strings are parsed again with the current culture. The first failing
                    // component ends the chain and valid stays false.
                    if (float.TryParse(vx_str, out vx) &&
                        float.TryParse(vy_str, out vy) &&
                        float.TryParse(vz_str, out vz) &&
                        float.TryParse(vw_str, out vw))
                    {
                        valid = true;
                    }
                }

                if (valid)
                {
                    // The values are used exactly as parsed; a quaternion whose length is not 1 is
                    // not rescaled.
                    return new Quaternion(vx, vy, vz, vw);
                }

                // Partly parsed input is discarded entirely and identity is returned.
                return Quaternion.identity;
            }

            // Non-string input goes to the base TypeConverter.
            return base.ConvertFrom(context, culture, value);
        }
    }
}
