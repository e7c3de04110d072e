/*
 * Reads the component-model attributes of a type (DisplayName, Description, Browsable), falling
 * back to the given name, an empty description and browsable when the type has none.
 */
using System;
using System.ComponentModel;

namespace Zenrovik.CyneZa.Runtime
{
    public static class AttributeUtility
    {
        public static string GetDisplayName(Type type, string defaultName)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(DisplayNameAttribute)) as DisplayNameAttribute;
            return string.IsNullOrEmpty(attribute?.DisplayName) ? defaultName : attribute.DisplayName;
        }

        public static string GetDescription(Type type)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(DescriptionAttribute)) as DescriptionAttribute;
            return attribute?.Description ?? string.Empty;
        }

        public static bool GetBrowsable(Type type)
        {
            var attribute = Attribute.GetCustomAttribute(type, typeof(BrowsableAttribute)) as BrowsableAttribute;
            return attribute?.Browsable ?? true;
        }
    }
}
