/*
 * Validation attribute that passes any non-null value through unchanged and rejects null.
 */
using System;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationNotNullAttribute : ValidationAttribute
    {
        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            if (value == null)
            {
                // Throws ArgumentNullException, which ValidationAttributeCollection.CorrectValue
                // rethrows as is instead of wrapping it in ArgumentException.
                throw new ArgumentNullException(nameof(value), $"Property '({instance.GetType().FullName}):{propertyInfo.Name}' 에는 null 을 사용할 수 없습니다.");
            }

            return value;
        }
    }
}
