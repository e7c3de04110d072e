/*
 * Describes properties whose type is System.Type and stores their values as text. Each descriptor
 * creates its own TypeTypeConverter when constructed, and its Converter property returns that
 * instance in place of the base converter.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Zenrovik.UModeler.Models;
using Zenrovik.UModeler.Models.TypeConverters;

namespace Zenrovik.UModeler.Models.Descriptors
{

#pragma warning disable SA1649 // File name should match first type name
    /// <summary>
    /// In-place property descriptor for System.Type.
    /// </summary>
    [UMPropertyDescriptor(typeof(Type))]
    class UMPropertyDescriptorType : UMPropertyDescriptor
#pragma warning restore SA1649 // File name should match first type name
    {
        /// <summary>
        /// Gets the type converter associated with each <see cref="T:System.ComponentModel.PropertyDescriptor" />.
        /// </summary>
        /// <returns>
        /// A <see cref="T:System.ComponentModel.TypeConverter" /> that is used to convert this property from one
        /// type to another.
        /// </returns>
        public override TypeConverter Converter { get; } = new TypeTypeConverter();

        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorType"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorType(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
        }

        /// <summary>
        /// Gets the serialization type.
        /// </summary>
        /// <returns>String</returns>
        public override Type SerializationType
        {
            get
            {
                // String is the stored form for a Type value; converting to and from that text is
                // left to the TypeTypeConverter returned by Converter.
                return typeof(string);
            }
        }
    }
}
