/*
 * A hashtable of resources, filled by CollectStyle from static types. Root is one dictionary
 * shared by the whole application.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.UI
{
    using Models;
    using Loggings;

    public class ResourceDictionary : Hashtable
    {
        private readonly object owner;

        public ResourceDictionary()
        {
        }

        public ResourceDictionary(object owner)
        {
            this.owner = owner;
        }

        /// <summary>
        /// Reads every public or non-public static property that carries StyleAttribute and stores
        /// its current value under the attribute's Key, so the property getters run now. A key seen
        /// again overwrites the earlier value, and a type with no such property only logs a
        /// warning.
        /// </summary>
        internal void CollectStyle(Type type)
        {
            if (type == null)
            {
                throw new ArgumentNullException(nameof(type));
            }

            if (!UMUtility.IsStaticClass(type))
            {
                throw new ArgumentException($"Type '{type}' must be static.", nameof(type));
            }

            var properties = type
                .GetProperties(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Select(item => new { item, attribute = System.Attribute.GetCustomAttribute(item, typeof(StyleAttribute)) as StyleAttribute });
            var styledProperties = properties.Where(a => a.attribute != null).Select(a => new { a.item, a.attribute });

            if (!styledProperties.Any())
            {
                UMLogger.Warning($"Type '{type}' does not have Attribute '{typeof(StyleAttribute)}'.");
            }

            foreach (var a in styledProperties)
            {
                this[a.attribute.Key] = a.item.GetValue(null);
            }
        }

        public static ResourceDictionary Root { get; } = new ResourceDictionary();
    }
}
