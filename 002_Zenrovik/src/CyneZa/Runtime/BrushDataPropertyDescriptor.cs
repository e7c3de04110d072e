/*
 * Lets a BrushData property be stored and edited as text. The nested converter writes BrushData to
 * a JSON string with JsonUtility and reads such a string back, and the descriptor declares string
 * as its serialization type. A string that fails to parse yields a default BrushData instead of an
 * exception.
 */
using Zenrovik.UModeler.Models;
using Zenrovik.CyneZa.Runtime;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using UnityEngine;
using System;
using MessagePack;

namespace Zenrovik.CyneZa.Runtime
{
    public class BrushDataPropertyDescriptor : UMPropertyDescriptor
    {
        [UMPropertyTypeConverter(typeof(BrushData))]
        class BrushDataConverter : TypeConverter
        {
            public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
            {
                // Only the BrushData-to-string case is handled here; every other pair goes to the
                // base converter.
                if (destinationType == typeof(string) && value is BrushData data)
                    return JsonUtility.ToJson(data);

                return base.ConvertTo(context, culture, value, destinationType);
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                if (sourceType == typeof(string))
                    return true;

                return base.CanConvertFrom(context, sourceType);
            }

            public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
            {
                if (value is string stringValue)
                {
                    try
                    {
                        return JsonUtility.FromJson(stringValue, typeof(BrushData));
                    }
                    catch
                    {
                        // Any exception from JsonUtility is swallowed and replaced by a
                        // default-constructed BrushData.
                        return new BrushData();
                    }
                }

                return base.ConvertFrom(context, culture, value);
            }
        }
        public override TypeConverter Converter { get; } = new BrushDataConverter();

        public BrushDataPropertyDescriptor(PropertyInfo propertyInfo) : base(propertyInfo)
        {
        }

        /// <summary>
        /// A new BrushData is constructed on every read of DefaultValue.
        /// </summary>
        public override object DefaultValue => new BrushData();
        public override Type SerializationType => typeof(string);
    }
}
