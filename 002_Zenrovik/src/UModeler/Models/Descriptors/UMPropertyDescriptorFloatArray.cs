/*
 * Describes a property holding a SerializableFloatArray and stores it as JSON text. Each
 * descriptor instance creates its own private FloatArrayConverter when it is constructed, returns
 * a fresh empty array as the default, and reports string as the serialization type. The converter
 * writes the array with JsonUtility.ToJson and reads it back with JsonUtility.FromJson, falling
 * back to an empty array when the text cannot be parsed. RotationSnapDescriptor and
 * MoveSnapDescriptor derive from this class and change only the default.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;
using Zenrovik.CyneZa.Runtime;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for float array.
    /// </summary>
    public class UMPropertyDescriptorFloatArray : UMPropertyDescriptor
    {
        /// <summary>
        /// Gets the type converter associated with each <see cref="T:System.ComponentModel.PropertyDescriptor" />.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.ComponentModel.TypeConverter" /> that is used to convert this property from one
        /// type to another.
        /// </returns>
        public override TypeConverter Converter { get; } = new FloatArrayConverter();

        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorFloatArray"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorFloatArray(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
        }

        /// <summary>
        /// Gets the default value of the property.
        /// </summary>
        /// <returns>
        /// The default value of the property.
        /// </returns>
        public override object DefaultValue
        {
            get
            {
                // A new array is built on every read, so a caller that edits the default cannot
                // alter later defaults.
                return new SerializableFloatArray();
            }
        }

        /// <summary>
        /// Gets the serialization type.
        /// </summary>
        /// <returns>String</returns>
        public override Type SerializationType
        {
            get
            {
                return typeof(string);
            }
        }

        /// <summary>
        /// This converter is reachable only through this descriptor's Converter property, because
        /// the class is private and nested.
        /// </summary>
        [UMPropertyTypeConverter(typeof(SerializableFloatArray))]
        private class FloatArrayConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                if (destinationType == typeof(string))
                {
                    var floatArray = value as SerializableFloatArray;
                    if (floatArray != null)
                    {
                        // Only a SerializableFloatArray is written as JSON. A null or other value,
                        // or a non-string target type, goes to the base converter below.
                        return JsonUtility.ToJson(floatArray);
                    }
                }

                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                {
                    return true;
                }

                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                var strValue = value as string;
                if (strValue != null)
                {
                    try
                    {
                        // Text that JsonUtility cannot parse throws here. The catch logs the
                        // exception and returns an empty array instead of failing the caller.
                        return JsonUtility.FromJson(strValue, typeof(SerializableFloatArray));
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                        return new SerializableFloatArray();
                    }
                }

                // Non-string input, including null, is left to the base TypeConverter.
                return base.ConvertFrom(context, culture, value);
            }
        }
    }
}
