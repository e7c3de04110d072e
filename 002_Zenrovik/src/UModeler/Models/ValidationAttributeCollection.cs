/*
 * Gathers, for one type, the ValidationAttribute instances on properties it declares itself, and
 * uses them in two ways. CorrectValue lets the attributes correct an incoming value for a named
 * property, which PropertiesObject.SetField uses while walking base types itself. Validate checks
 * an object's current property values and fails if any attribute would change them. Instances are
 * cached per type by Get.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal sealed class ValidationAttributeCollection
    {
        /// <summary>
        /// These three maps come from the same grouping and hold only properties declared directly
        /// on Type that carry at least one ValidationAttribute.
        /// </summary>
        private readonly Dictionary<PropertyInfo, ValidationAttribute[]> validationsByPropertyInfo;
        private readonly Dictionary<string, ValidationAttribute[]> validationsByPropertyName;
        private readonly Dictionary<string, PropertyInfo> propertyInfoByPropertyName;

        private readonly BindingFlags bindingFlags;

        /// <summary>
        /// Cache used only by Get and ValidateByInstance.
        /// </summary>
        private static readonly Dictionary<Type, ValidationAttributeCollection> validationsByType = new Dictionary<Type, ValidationAttributeCollection>();

        public ValidationAttributeCollection(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            // Static classes are scanned for static properties and all other types for instance
            // properties, both public and non-public.
            BindingFlags bindingFlags = (UMUtility.IsStaticClass(type) ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public | BindingFlags.NonPublic;

            // Deferred query; each ToDictionary call below runs it again and gets the same
            // grouping.
            var groups =
                from propertyInfo in type.GetProperties(bindingFlags | BindingFlags.DeclaredOnly)
                from attribute in Attribute.GetCustomAttributes(propertyInfo, typeof(ValidationAttribute)).Cast<ValidationAttribute>()
                group attribute by propertyInfo into propertyGroup
                select propertyGroup;

            this.Type = type;
            this.validationsByPropertyInfo = groups.ToDictionary(item => item.Key, item => item.ToArray());
            this.validationsByPropertyName = groups.ToDictionary(item => item.Key.Name, item => item.ToArray());
            this.propertyInfoByPropertyName = groups.ToDictionary(item => item.Key.Name, item => item.Key);
            this.bindingFlags = bindingFlags;
        }

        public static ValidationAttributeCollection Get(Type type)
        {
            if (!validationsByType.ContainsKey(type))
            {
                validationsByType.Add(type, new ValidationAttributeCollection(type));
            }
            return validationsByType[type];
        }

        /// <summary>
        /// Uses the runtime type only, so properties declared on base types are not checked.
        /// </summary>
        public static void ValidateByInstance(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }

            Get(instance.GetType()).Validate(instance);
        }

        /// <summary>
        /// Runs the attributes in order, each receiving the previous result, and returns true only
        /// if the final value differs from the incoming one. An unknown property name returns false
        /// and leaves the value untouched.
        /// </summary>
        public bool CorrectValue<T>(PropertyInstance instance, string propertyName, ref T value)
        {
            if (validationsByPropertyName.ContainsKey(propertyName))
            {
                ValidationAttribute[] attributes = validationsByPropertyName[propertyName];
                PropertyInfo propertyInfo = propertyInfoByPropertyName[propertyName];
                T field = value;
                // An ArgumentNullException, such as the one from ValidationNotNullAttribute,
                // passes through unwrapped. Any other failure, including a result that cannot be
                // cast to T, becomes an ArgumentException naming the type and property.
                foreach (ValidationAttribute attribute in attributes)
                {
                    try
                    {
                        object newValue = attribute.Correct(instance.Instance, propertyInfo, value);
                        value = (T)newValue;
                    }
                    catch (ArgumentNullException e)
                    {
                        throw e;
                    }
                    catch (Exception e)
                    {
                        // Reports the value as it stood before the failing attribute ran.
                        string valueText = object.Equals(value, null) ? "null" : $"{value}";
                        throw new ArgumentException($"Value '{valueText}' is not available for Property '{Type.FullName}.{propertyName}'.", "value", e);
                    }
                }
                return !object.Equals(field, value);
            }

            return false;
        }

        /// <summary>
        /// Reads the current values and changes nothing. The instance may be Type itself or any
        /// type derived from it.
        /// </summary>
        public void Validate(object instance)
        {
            if (instance == null)
            {
                throw new ArgumentNullException(nameof(instance));
            }
            if (!Type.IsAssignableFrom(instance.GetType()))
            {
                throw new ArgumentException($"Argument '{instance}' must be a type derived from '{Type}'.", nameof(instance));
            }

            foreach (PropertyInfo propertyInfo in validationsByPropertyInfo.Keys)
            {
                Validate(instance, propertyInfo);
            }
        }

        public Type Type { get; }

        private void Validate(object instance, PropertyInfo propertyInfo)
        {
            object value = propertyInfo.GetValue(instance);
            ValidationAttribute[] attributes = validationsByPropertyInfo[propertyInfo];
            object propertyValue = value;
            foreach (ValidationAttribute attribute in attributes)
            {
                try
                {
                    value = attribute.Correct(instance, propertyInfo, value);
                }
                catch (Exception e)
                {
                    string valueText = object.Equals(value, null) ? "null" : $"{value}";
                    throw new InvalidOperationException($"Value '{valueText}' is not available for Property '{Type.FullName}.{propertyInfo.Name}'.", e);
                }

                // Each attribute's result is compared with the value first read. An attribute that
                // would turn 12 into 10 makes the property invalid, and the loop stops there with
                // an InvalidOperationException.
                if (!object.Equals(value, propertyValue))
                {
                    throw new InvalidOperationException($"Value '{value}' is not available for Property '{Type.FullName}.{propertyInfo.Name}'.");
                }
            }
        }
    }
}
