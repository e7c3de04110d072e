/*
 * Describes UnityEngine.AnimationCurve properties and reports string as their serialization type.
 * Its attribute is written as UMPropertyDescriptorAttribute, which names the same attribute the
 * other descriptors use as UMPropertyDescriptor.
 */
using System;
using System.Reflection;
using Zenrovik.UModeler.Models;
using UnityEngine;

namespace Zenrovik.UModeler.Models.Descriptors
{
    /// <summary>
    /// In-place property descriptor for <see cref="AnimationCurve"/>.
    /// </summary>
    [UMPropertyDescriptorAttribute(typeof(AnimationCurve))]
    internal class UMPropertyDescriptorAnimationCurve : UMPropertyDescriptor
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="UMPropertyDescriptorAnimationCurve"/> class.
        /// </summary>
        /// <param name="propertyInfo">The property information.</param>
        public UMPropertyDescriptorAnimationCurve(PropertyInfo propertyInfo) :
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
                // A whole curve, with all its keys, is given a single string as its stored form.
                return typeof(string);
            }
        }
    }
}
