/*
 * Builds a map once, on first use of this class. For each concrete FrameworkElement class in
 * StartupAssemblies.Items that carries ResourceAttribute, it stores a new instance of that
 * attribute's ResourceType. Resource lookups then go by the exact element type. Any exception
 * thrown while building the map surfaces as a TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenrovik.UModeler.Models;

namespace Zenrovik.UModeler.UI {
    internal static class ResourceDictionaryUtility {
        private static readonly Dictionary<Type, ResourceDictionary> resourcesByType;

        static ResourceDictionaryUtility() {
            // The attribute is read without inheritance, so a subclass gets no dictionary from its
            // base class. If ResourceType does not derive from ResourceDictionary, the stored
            // value is null, and the lookups below treat that like a missing type.
            resourcesByType = (from assembly in StartupAssemblies.Items
                               from type in assembly.GetTypes()
                               where typeof(FrameworkElement).IsAssignableFrom(type)
                                   && type.IsClass && !type.IsAbstract
                               let attribute = Attribute.GetCustomAttribute(type, typeof(ResourceAttribute), false) as ResourceAttribute
                               where attribute != null
                               select new {
                                   Key = type,
                                   Value = Activator.CreateInstance(attribute.ResourceType) as ResourceDictionary
                               })
                              .ToDictionary(item => item.Key, item => item.Value);
        }

        public static ResourceDictionary GetResourceDictionary(Type type) {
            if (type == null) {
                throw new ArgumentNullException("type");
            }

            if (resourcesByType.ContainsKey(type)) {
                return resourcesByType[type];
            }

            return null;
        }

        public static bool ContainsKey(Type type, object key) {
            var section = GetResourceDictionary(type);
            if (section != null) {
                if (section.ContainsKey(key)) {
                    return true;
                }
            }

            return false;
        }

        public static object FindResource(Type type, object key) {
            var section = GetResourceDictionary(type);
            if (section != null) {
                if (section.ContainsKey(key)) {
                    return section[key];
                }
            }

            // Returns null both for a missing key and for a key stored with a null value;
            // ContainsKey tells the two apart.
            return null;
        }
    }
}
