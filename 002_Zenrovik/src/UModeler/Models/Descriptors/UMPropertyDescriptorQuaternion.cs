/*
 * Describes properties of type UnityEngine.Quaternion, named in its UMPropertyDescriptor
 * attribute, and reports string as their serialization type. All other behavior is inherited from
 * UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for UnityEngine.Quaternion
    /// </summary>
    [UMPropertyDescriptor(typeof(Quaternion))]
    class UMPropertyDescriptorQuaternion : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorQuaternion"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorQuaternion(PropertyInfo propertyInfo) :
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
                // UnityEngineQuaternionTypeConverter carries a matching Quaternion tag and
                // converts rotations to and from "x, y, z, w" text.
                return typeof(string);
            }
        }
    }
}
