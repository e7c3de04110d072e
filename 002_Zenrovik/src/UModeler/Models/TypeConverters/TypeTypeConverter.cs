/*
 * Converts System.Type values to and from text, the type's assembly-qualified name, through
 * TypeUtility. Null or a non-Type value becomes an empty string, and text that names no loaded
 * type reads back as null.
 */
using System;
using System.ComponentModel;
using System.Globalization;

namespace Zenrovik.UModeler.Models.TypeConverters
{
    /// <summary>
    /// System.Type type converter
    /// </summary>
    class TypeTypeConverter : TypeConverter
    {
        /// <summary>
        /// Converts a Type to its assembly-qualified name.
        /// </summary>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string))
            {
                return TypeUtility.GetTypeName(value as Type);
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Text can be converted to a Type.
        /// </summary>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts an assembly-qualified name to the Type it names.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string typeName)
            {
                return typeName == string.Empty ? null : TypeUtility.GetType(typeName);
            }

            return base.ConvertFrom(context, culture, value);
        }
    }
}
