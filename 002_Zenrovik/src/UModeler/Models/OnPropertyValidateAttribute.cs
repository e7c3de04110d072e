/*
 * A property event attribute whose preferred handler name is built from the property name, so
 * property Size maps to OnSizePropertyValidate.
 */
using System.Reflection;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public sealed class OnPropertyValidateAttribute : OnPropertyEventAttribute
    {
        public OnPropertyValidateAttribute(string propertyName) : base(propertyName)
        {
        }

        protected override string GetPreferredMethodName(PropertyInfo propertyInfo)
        {
            return $"On{propertyInfo.Name}PropertyValidate";
        }
    }
}
