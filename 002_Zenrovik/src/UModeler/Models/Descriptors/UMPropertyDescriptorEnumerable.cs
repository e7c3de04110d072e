/*
 * Describes properties whose type is IEnumerable, as named in its UMPropertyDescriptor attribute,
 * and gives string as their serialization type. All other behavior is inherited from
 * UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using System.Collections;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for IEnumerable.
    /// </summary>
    [UMPropertyDescriptor(typeof(IEnumerable))]
    class UMPropertyDescriptorEnumerable : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorEnumerable"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorEnumerable(PropertyInfo propertyInfo) :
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
                // No element type is recorded here; every IEnumerable property reports the same
                // string type, whatever it contains.
                return typeof(string);
            }
        }
    }
}
