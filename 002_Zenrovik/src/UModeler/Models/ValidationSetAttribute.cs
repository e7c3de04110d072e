/*
 * Accepts only a property value that equals one of the allowed items. The items are the ones
 * given to the attribute, or those that a derived attribute returns from OnGetItems for the
 * instance. Each item is first mapped through UMUtility.GetActualValue for the property before
 * comparison, so [ValidationSet(1, 2)] also serves a float property. Any other value is refused
 * with UMPropertyException.
 */
using System;
using System.Collections;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ValidationSetAttribute : ValidationAttribute
    {
        public ValidationSetAttribute(params object[] items)
        {
            this.Items = items;
        }

        public object[] Items { get; }

        /// <summary>
        /// 허용되는 값들을 가져옵니다.
        /// </summary>
        /// <param name="instance">Property를 가진 객체</param>
        /// <param name="propertyName">Property 이름</param>
        protected virtual IEnumerable OnGetItems(object instance, string propertyName)
        {
            return this.Items;
        }

        protected override object OnCorrect(object instance, PropertyInfo propertyInfo, object value)
        {
            foreach (object item in OnGetItems(instance, propertyInfo.Name))
            {
                if (object.Equals(UMUtility.GetActualValue(propertyInfo, item), value))
                {
                    return value;
                }
            }

            throw new UMPropertyException(string.Format("Value '{0}' is not one of the values allowed for Property '({1}):{2}'.", value, propertyInfo.DeclaringType.FullName, propertyInfo.Name),
                                          propertyInfo.Name);
        }
    }
}
