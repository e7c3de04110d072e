/*
 * Describes enum properties and stores their values as text. At construction it records once
 * whether the property's enum type carries the Flags attribute, and exposes that as IsFlags.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for Enum.
    /// </summary>
    [UMPropertyDescriptor(typeof(Enum))]
    class UMPropertyDescriptorEnum : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorEnum"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorEnum(PropertyInfo propertyInfo) :
            base(propertyInfo)
        {
            // PropertyType has already been set by the base constructor when this runs. The
            // attribute is looked up on the enum type itself, not on the property, and IsFlags
            // does not change for the life of the descriptor.
            this.IsFlags = Attribute.GetCustomAttribute(this.PropertyType, typeof(FlagsAttribute)) != null;
        }

        /// <summary>
        /// Gets the serialization type.
        /// </summary>
        /// <returns>String</returns>
        public override Type SerializationType
        {
            get
            {
                // The same string type is reported whether or not IsFlags is true.
                return typeof(string);
            }
        }

        /// <summary>
        /// Gets a value indicating whether this instance is flags.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is flags; otherwise, <c>false</c>.
        /// </value>
        public bool IsFlags { get; }
    }
}
