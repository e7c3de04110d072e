/*
 * Attribute for properties that stores a required related property name, passed to the
 * constructor, and a settable ConditionPropertyType chosen when the attribute is applied.
 */
using System;

namespace Zenrovik.UModeler.Models
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class ConditionPropertyAttribute : Attribute
    {
        public string PropertyName { get; }
        public ConditionPropertyType Type { get; set; }

        public ConditionPropertyAttribute(string propertyName)
        {
            PropertyName = propertyName ?? throw new ArgumentNullException(nameof(propertyName));
        }
    }
}
