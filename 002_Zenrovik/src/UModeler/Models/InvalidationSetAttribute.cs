/*
 * Rejects a property value that equals any of the listed items. Each item is first mapped through
 * UMUtility.GetActualValue for the property before comparison, and values that match nothing are
 * returned unchanged.
 */
using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class InvalidationSetAttribute : ValidationAttribute
    {
        public InvalidationSetAttribute(params object[] items)
        {
            this.Items = items;
        }

        public object[] Items { get; }

        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            foreach (object item in Items)
            {
                object actualValue = UMUtility.GetActualValue(propertyInfo, item);
                // object.Equals is used, so a null item rejects a null value, and boxed values
                // compare by their own Equals.
                if (object.Equals(actualValue, value))
                {
                    // The exception carries the property name, so callers can tell which property
                    // was refused.
                    throw new UMPropertyException(string.Format("Property '({0}):{1}' 의 값은 '{2}' 과 같지 않아야 합니다.", propertyInfo.DeclaringType.FullName, propertyInfo.Name, item), 
                                                  propertyInfo.Name);
                }
            }

            return value;
        }
    }
}
