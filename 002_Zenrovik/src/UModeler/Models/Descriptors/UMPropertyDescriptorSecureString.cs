/*
 * Describes SecureString properties, the type named in its UMPropertyDescriptor attribute, and
 * reports string as their serialization type. All other behavior is inherited from
 * UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using System.Security;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for SecureString
    /// </summary>
    [UMPropertyDescriptor(typeof(SecureString))]
    class UMPropertyDescriptorSecureString : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorSecureString"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorSecureString(PropertyInfo propertyInfo) :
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
                // SecureStringTypeConverter carries the matching SecureString tag and turns the
                // value into a string of its plain characters.
                return typeof(string);
            }
        }
    }
}
