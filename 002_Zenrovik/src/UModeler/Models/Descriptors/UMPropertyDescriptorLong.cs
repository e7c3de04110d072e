/*
 * Describes Int64 properties, the type named in its UMPropertyDescriptor attribute, and reports
 * string rather than a numeric type as their serialization type. Everything else is inherited from
 * UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for long.
    /// </summary>
    [UMPropertyDescriptor(typeof(Int64))]
    class UMPropertyDescriptorLong : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorLong"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorLong(PropertyInfo propertyInfo) :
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
                // Only the stored form is text; the descriptor still serves properties whose
                // declared type is Int64.
                return typeof(string);
            }
        }
    }
}
