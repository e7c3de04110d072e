/*
 * Describes properties of type UnityEngine.Color, the type named in its UMPropertyDescriptor
 * attribute, and reports string as the type their values are serialized to. Everything else comes
 * from the UMPropertyDescriptor base.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for UnityEngine.Color
    /// </summary>
    [UMPropertyDescriptor(typeof(Color))]
    class UMPropertyDescriptorColor : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorColor"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorColor(PropertyInfo propertyInfo) :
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
                // The Color32 descriptor returns the same string type, so both color forms are
                // stored as text.
                return typeof(string);
            }
        }
    }
}
