/*
 * Describes UnityEngine.Vector3 properties, named in its UMPropertyDescriptor attribute, and
 * reports string as their serialization type. Everything else comes from UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for UnityEngine.Vector3
    /// </summary>
    [UMPropertyDescriptor(typeof(Vector3))]
    class UMPropertyDescriptorVector3 : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorVector3"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorVector3(PropertyInfo propertyInfo) :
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
                // UnityEngineVector3TypeConverter carries the matching Vector3 tag and converts
                // vectors to and from "x, y, z" text.
                return typeof(string);
            }
        }
    }
}
