/*
 * Presents one reflected property to System.ComponentModel consumers as a PropertyDescriptor,
 * taking its labels from Unity attributes on the property. Display name, description and
 * visibility are looked up again on each access. The display name comes from InspectorName or else
 * UMUtility.GetDisplayName, and the description from Tooltip or else the base description.
 * HideInInspector hides the property. Values are read and written by reflection, and every write
 * notifies value-changed subscribers.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    internal class InternalChildPropertyDescriptor : PropertyDescriptor
    {
        private readonly PropertyInfo propertyInfo;

        /// <summary>
        /// All custom attributes on the property, inherited ones included, are handed to the base,
        /// so Attributes reflects them.
        /// </summary>
        public InternalChildPropertyDescriptor(PropertyInfo propertyInfo) : base(propertyInfo.Name, Attribute.GetCustomAttributes(propertyInfo))
        {
            this.propertyInfo = propertyInfo;
        }

        public override Type ComponentType => propertyInfo.DeclaringType;
        /// <summary>
        /// A property without a setter reports itself as read-only.
        /// </summary>
        public override bool IsReadOnly => !propertyInfo.CanWrite;
        public override Type PropertyType => propertyInfo.PropertyType;
        public override string DisplayName
        {
            get
            {
                var attribute = Attribute.GetCustomAttribute(propertyInfo, typeof(InspectorNameAttribute)) as InspectorNameAttribute;
                if (attribute != null) return attribute.displayName;
                return UMUtility.GetDisplayName(Name);
            }
        }
        public override string Description
        {
            get
            {
                var attribute = Attribute.GetCustomAttribute(propertyInfo, typeof(TooltipAttribute)) as TooltipAttribute;
                if (attribute != null) return attribute.tooltip;
                return base.Description;
            }
        }
        public override bool IsBrowsable
        {
            get
            {
                var attribute = Attribute.GetCustomAttribute(propertyInfo, typeof(HideInInspector)) as HideInInspector;
                if (attribute != null) return false;
                return base.IsBrowsable;
            }
        }

        public override object GetValue(object component)
        {
            return propertyInfo.GetValue(component);
        }

        public override void SetValue(object component, object value)
        {
            propertyInfo.SetValue(component, value);
            // Raised after the write, so handlers added with AddValueChanged for this component
            // see the new value.
            OnValueChanged(component, EventArgs.Empty);
        }

        /// <summary>
        /// Reset is not supported, and values are never marked for serialization.
        /// </summary>
        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }
    }
}
