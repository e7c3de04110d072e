/*
 * Converts SecureString values to and from plain strings. Writing copies the secure contents into
 * an unmanaged Unicode buffer, builds a managed string from that buffer, then zeroes and frees it.
 * Reading appends each character of the text to a new SecureString and seals it as read-only. Any
 * string is accepted as input. On output, a missing or non-SecureString value becomes an empty
 * string.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;

namespace Zenrovik.UModeler.Models.TypeConverters
{
    /// <summary>
    /// SecureString type converter
    /// </summary>
    [UMPropertyTypeConverter(typeof(SecureString))]
    class SecureStringTypeConverter : TypeConverter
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
            if (destinationType == typeof(string))
            {
                var secureString = value as SecureString;
                if (secureString != null)
                {
                    // The returned string is an ordinary managed copy of the protected characters.
                    return SecureStringToString(secureString);
                }

                // When string is requested, null or any other type gives "" rather than the base
                // converter's result.
                return string.Empty;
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
                // strValue is never null here, so the null check in ToSecureString is not reached
                // from this path.
                return ToSecureString(strValue);
            }

            return base.ConvertFrom(context, culture, value);
        }

        private static string SecureStringToString(SecureString value)
        {
            var valuePtr = IntPtr.Zero;
            try
            {
                // This allocates unmanaged memory holding the plain characters. The finally block
                // releases it even if PtrToStringUni throws.
                valuePtr = Marshal.SecureStringToGlobalAllocUnicode(value);
                return Marshal.PtrToStringUni(valuePtr);
            }
            finally
            {
                // The buffer is overwritten with zeros before it is freed, so the plain text does
                // not stay in unmanaged memory.
                Marshal.ZeroFreeGlobalAllocUnicode(valuePtr);
            }
        }

        private static SecureString ToSecureString(string unsecureString)
        {
            if (unsecureString == null)
            {
                throw new ArgumentNullException(nameof(unsecureString));
            }

            // Aggregate threads one SecureString through every character: "ab" appends 'a' then
            // 'b', and the result selector seals it once at the end. An empty string yields an
            // empty read-only SecureString.
            return unsecureString.Aggregate(
                new SecureString(),
                (ss, c) =>
                {
                    ss.AppendChar(c);
                    return ss;
                },
                ss =>
                {
                    // Once this runs, AppendChar on the returned instance throws, so callers
                    // receive a sealed value.
                    ss.MakeReadOnly();
                    return ss;
                });
        }
    }
}
