/*
 * Describes UnityEngine.Vector2 properties, named in its UMPropertyDescriptor attribute, and
 * reports string as their serialization type. All other behavior is inherited from
 * UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for UnityEngine.Vector2
    /// </summary>
    [UMPropertyDescriptor(typeof(Vector2))]
    class UMPropertyDescriptorVector2 : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorVector2"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorVector2(PropertyInfo propertyInfo) :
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
                // UnityEngineVector2TypeConverter carries the matching Vector2 tag and converts
                // vectors to and from "x, y" text.
                return typeof(string);
            }
        }
    }
}
