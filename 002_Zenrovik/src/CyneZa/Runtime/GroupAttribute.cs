using System;

namespace Zenrovik.CyneZa.Runtime
{
    /// <summary>
    /// Specifies which group the property belong to.
    /// Attach this attribute to a class property and specify group name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class GroupAttribute : Attribute
    {
        public const string Basic = "Basic";

        /// <summary>
        /// Group of the Command property.
        /// </summary>
        public string Group { get; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="group">Group that the property belong to.</param>
        public GroupAttribute(object group)
        {
            if(group == null)
            {
                throw new ArgumentNullException(nameof(group));
            }

            if(!(group is string || group is Enum))
            {
                throw new ArgumentException($"{nameof(group)} must be string or enum.");
            }

            Group = $"{group}";
        }

        public static string GetGroup(Type type)
        {
            var groupAttr = Attribute.GetCustomAttribute(type, typeof(GroupAttribute)) as GroupAttribute;
            if(groupAttr != null)
            {
                return groupAttr.Group;
            }

            return Basic;
        }
    }
}
