/*
 * Describes UnityEngine.Color32 properties, named in its UMPropertyDescriptor attribute, and
 * reports string as their serialization type. Everything else comes from the UMPropertyDescriptor
 * base.
 */
using System;
using System.Reflection;
using UnityEngine;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for UnityEngine.Color32
    /// </summary>
    [UMPropertyDescriptor(typeof(Color32))]
    class UMPropertyDescriptorColor32 : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorColor32"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorColor32(PropertyInfo propertyInfo) :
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
                // The Color descriptor returns the same string type, so byte-based and float-based
                // colors are both stored as text.
                return typeof(string);
            }
        }
    }
}
