/*
 * Reflection helpers that read UMPropertyAttribute and UMPropertyGroupAttribute metadata, check
 * whether objects or static classes can report property changes, attach and detach PropertyChanged
 * handlers on either, and order property descriptors so each comes after those it depends on. Most
 * property lookups go through GetPropertyAttribute, which throws when the attribute is absent, so
 * these helpers expect annotated properties. A static class acts in place of an instance by
 * exposing a static PropertyChanged event, and the Validate methods check for that event by
 * reflection before handlers are added or values set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public static class UMUtility
    {
        /// <summary>
        /// Fallback used when neither the property nor its declaring class names a category.
        /// </summary>
        private const string defaultCategory = "Misc";

        public static string GetName(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            return propertyAttribute.Name != string.Empty ? propertyAttribute.Name : propertyInfo.Name;
        }

        public static string GetDisplayName(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            var name              = propertyAttribute.Name != string.Empty ? propertyAttribute.Name : propertyInfo.Name;
            // Example: with no attribute name or display name, property fooBar is shown as "Foo
            // Bar".
            return propertyAttribute.DisplayName != string.Empty ? propertyAttribute.DisplayName : GetDisplayName(name);
        }

        /// <summary>
        /// Works in two passes. The first capitalises the leading letter when the name starts with
        /// two lowercase letters and has at least three characters. The second inserts a space
        /// wherever a lowercase letter is followed by an uppercase one. "fooBar" becomes "FooBar"
        /// and then "Foo Bar". "ab" is left as it is, because the first pattern needs a third
        /// character, and "xY" becomes "x Y".
        /// </summary>
        public static string GetDisplayName(string name)
        {
            return Regex.Replace(
                Regex.Replace(name, @"^([a-z])([a-z].+)", new MatchEvaluator(item => item.Groups[1].Value.ToUpper() + item.Groups[2].Value)),
                @"([a-z])([A-Z])", "$1 $2");
        }

        public static string GetContextName(this Type declaringType)
        {
            // GetClassAttribute may log a warning and return null, and then the type's full name
            // is used.
            var attribute = GetClassAttribute(declaringType);
            return attribute == null || attribute.Name == string.Empty ? declaringType.FullName : attribute.Name;
        }

        /// <summary>
        /// Precedence: the attribute's own Comment, then a DescriptionAttribute, then Unity's
        /// TooltipAttribute, otherwise an empty string.
        /// </summary>
        public static string GetComment(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            if (propertyAttribute.Comment != string.Empty)
            {
                return propertyAttribute.Comment;
            }

            if (Attribute.GetCustomAttribute(propertyInfo, typeof(DescriptionAttribute)) is DescriptionAttribute descriptionAttribute)
            {
                return descriptionAttribute.Description;
            }

            if (Attribute.GetCustomAttribute(propertyInfo, typeof(TooltipAttribute)) is TooltipAttribute tooltipAttribute)
            {
                return tooltipAttribute.tooltip;
            }

            return string.Empty;
        }

        public static string GetShortcutID(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            return propertyAttribute.ShortcutID != string.Empty ? propertyAttribute.ShortcutID : string.Empty;
        }

        /// <summary>
        /// Precedence: the property attribute, then the declaring class's group attribute, then
        /// "Misc".
        /// </summary>
        public static string GetCategory(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            if (propertyAttribute.Category != string.Empty)
            {
                return propertyAttribute.Category;
            }

            var classAttribute = GetClassAttribute(propertyInfo.DeclaringType);
            if (classAttribute != null && classAttribute.Category != string.Empty)
            {
                return classAttribute.Category;
            }

            return defaultCategory;
        }

        public static Type GetDescriptorType(this PropertyInfo propertyInfo)
        {
            var propertyAttribute = GetPropertyAttribute(propertyInfo);
            var  descriptorType      = propertyAttribute.DescriptorType;
            // IsSubclassOf excludes the type itself, so naming UMPropertyDescriptor directly is
            // rejected; null passes and is returned unchanged.
            if (descriptorType != null && !descriptorType.IsSubclassOf(typeof(UMPropertyDescriptor)))
            {
                throw new ArgumentException($"Type '{descriptorType}' is not an inherited type from '{typeof(UMPropertyDescriptor)}'.");
            }

            return propertyAttribute.DescriptorType;
        }

        /// <summary>
        /// Coerces a value to the property's type. Null is allowed only for reference types, an
        /// already assignable value is returned as it is, and anything else goes through the type's
        /// TypeConverter with the current culture. Example: "42" for an int property converts to
        /// 42, while a value no converter accepts throws.
        /// </summary>
        public static object GetActualValue(PropertyInfo propertyInfo, object value)
        {
            var type = propertyInfo.PropertyType;

            if (value == null)
            {
                if (type.IsValueType)
                {
                    throw new ArgumentException($"Type '{type}' cannot have a value of 'null'.");
                }

                return value;
            }

            if (value.GetType() == type || type.IsAssignableFrom(value.GetType()))
            {
                return value;
            }

            var typeConverter = TypeDescriptor.GetConverter(type);
            if (typeConverter.CanConvertFrom(null, value.GetType()))
            {
                return typeConverter.ConvertFrom(null, System.Globalization.CultureInfo.CurrentCulture, value);
            }

            throw new ArgumentException($"Value '{value}' cannot be converted to Type '{type}'.");
        }

        /// <summary>
        /// Yields the descriptors named in descriptor.Dependencies, in that order. Names with no
        /// matching node are skipped, and SingleOrDefault throws if two nodes share a name. The
        /// sequence is lazy and scans nodes again for each name.
        /// </summary>
        public static IEnumerable<UMPropertyDescriptor> GetDependencies(IEnumerable<UMPropertyDescriptor> nodes, UMPropertyDescriptor descriptor)
        {
            foreach (var dependency in descriptor.Dependencies)
            {
                var target = nodes.SingleOrDefault(i => i.PropertyName == dependency);
                if (target != null)
                {
                    yield return target;
                }
            }
        }

        public static UMPropertyAttribute GetPropertyAttribute(this PropertyInfo propertyInfo)
        {
            if (propertyInfo == null)
            {
                throw new ArgumentNullException(nameof(propertyInfo));
            }

            // Every helper above that reads this attribute fails here with ArgumentException when
            // the attribute is missing.
            if (!(Attribute.GetCustomAttribute(propertyInfo, typeof(UMPropertyAttribute)) is UMPropertyAttribute propertyAttribute))
            {
                throw new ArgumentException($"Member '{propertyInfo.DeclaringType.Name}.{propertyInfo.Name}' does not have Attribute '{nameof(UMPropertyAttribute)}'.", nameof(propertyInfo));
            }

            return propertyAttribute;
        }

        public static UMPropertyGroupAttribute GetClassAttribute(Type declaringType)
        {
            if (declaringType == null)
            {
                throw new ArgumentNullException(nameof(declaringType));
            }

            var attribute = Attribute.GetCustomAttribute(declaringType, typeof(UMPropertyGroupAttribute)) as UMPropertyGroupAttribute;
            // Abstract types are exempt from the warning; callers must handle a null result in
            // either case.
            if (attribute == null && declaringType.IsAbstract == false)
            {
                Debug.LogWarning($"Type '{declaringType}' does not have Attribute '{nameof(UMPropertyGroupAttribute)}' defined.");
            }

            return attribute;
        }

        public static bool IsStaticClass(this Type staticType)
        {
            if (staticType == null)
            {
                return false;
            }

            // A C# static class is abstract and sealed at run time and has no constructor; an
            // abstract sealed type with a public parameterless constructor does not count.
            return staticType.GetConstructor(Type.EmptyTypes) == null && staticType.IsAbstract && staticType.IsSealed;
        }

        public static bool HasPropertyChangedEvent(Type staticType)
        {
            if (IsStaticClass(staticType) == false)
            {
                return false;
            }

            // Any visibility is accepted, but the event must be static and named exactly
            // PropertyChanged.
            return staticType.GetEvent("PropertyChanged", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) != null;
        }

        /// <summary>
        /// Non-throwing counterpart of ValidatePropertyClass(object).
        /// </summary>
        public static bool VerifyPropertyClass(object obj)
        {
            return obj is INotifyPropertyChanged;
        }

        public static void ValidatePropertyClass(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

            if (!(obj is INotifyPropertyChanged propertyClass))
            {
                throw new ArgumentException($"Argument '{obj}' must have Interface '{nameof(INotifyPropertyChanged)}' implemented.", nameof(obj));
            }
        }

        public static void ValidateStaticType(Type staticType)
        {
            if (IsStaticClass(staticType) == false)
            {
                throw new ArgumentException($"Type '{staticType}' is not a static type.", nameof(staticType));
            }
        }

        public static void ValidateEventName(Type staticType, string eventName)
        {
            if (IsStaticClass(staticType) == false)
            {
                throw new ArgumentException($"Type '{staticType}' is not a static type.", nameof(staticType));
            }

            if (eventName == null)
            {
                throw new ArgumentNullException(nameof(eventName));
            }

            if (eventName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(eventName));
            }

            // The event must be static; any visibility is accepted.
            if (staticType.GetEvent(eventName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) == null)
            {
                throw new ArgumentException($"Type '{staticType}' does not have event '{eventName}'.", nameof(staticType));
            }
        }

        public static bool VerifyPropertyClass(this Type staticType)
        {
            return IsStaticClass(staticType) && HasPropertyChangedEvent(staticType);
        }

        public static void ValidatePropertyClass(Type staticType)
        {
            if (IsStaticClass(staticType) == false)
            {
                throw new ArgumentException($"Type '{staticType}' is not a static type.", nameof(staticType));
            }

            if (HasPropertyChangedEvent(staticType) == false)
            {
                throw new ArgumentException($"Type '{staticType}' does not have event '{nameof(INotifyPropertyChanged.PropertyChanged)}'.", nameof(staticType));
            }
        }

        /// <summary>
        /// Also requires the type to pass ValidatePropertyClass, so a static class without
        /// PropertyChanged fails here even if the property exists.
        /// </summary>
        public static void ValidatePropertyName(Type staticType, string propertyName)
        {
            ValidatePropertyClass(staticType);

            if (propertyName == null)
            {
                throw new ArgumentNullException(nameof(propertyName));
            }

            if (propertyName == string.Empty)
            {
                throw new ArgumentException("An empty string is not allowed.", nameof(propertyName));
            }

            if (staticType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static) == null)
            {
                throw new ArgumentException($"Type '{staticType}' does not have property '{propertyName}'.", nameof(propertyName));
            }
        }

        /// <summary>
        /// Unlike GetActualValue, no conversion is tried: an int property given "42" is rejected
        /// here.
        /// </summary>
        public static void ValidatePropertyValue(Type staticType, string propertyName, object value)
        {
            ValidatePropertyName(staticType, propertyName);

            var type = staticType.GetProperty(propertyName, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static).PropertyType;
            if (value == null && type.IsValueType)
            {
                throw new ArgumentException($"Type '{staticType}' 's Property '{propertyName}' is a value type, so the value 'null' is not allowed.");
            }

            if (value != null && !type.IsAssignableFrom(value.GetType()))
            {
                throw new ArgumentException($"Type '{staticType}' 's Property '{propertyName}' cannot be set Value '{value}'.");
            }
        }

        public static void AttachPropertyChangedEvent(object obj, PropertyChangedEventHandler handler)
        {
            // Throws on null or on an object that does not implement INotifyPropertyChanged, so
            // the type test below always succeeds.
            ValidatePropertyClass(obj);
            if (obj is INotifyPropertyChanged propertyClass)
            {
                propertyClass.PropertyChanged += handler;
            }
        }

        public static void DetachPropertyChangedEvent(object obj, PropertyChangedEventHandler handler)
        {
            ValidatePropertyClass(obj);
            if (obj is INotifyPropertyChanged propertyClass)
            {
                propertyClass.PropertyChanged -= handler;
            }
        }

        /// <summary>
        /// Adds the handler through the static event's add accessor, including a non-public one;
        /// the target is null because the event is static.
        /// </summary>
        public static void AttachPropertyChangedEvent(Type staticType, PropertyChangedEventHandler handler)
        {
            ValidatePropertyClass(staticType);
            var eventInfo = staticType.GetEvent("PropertyChanged", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            eventInfo.GetAddMethod(true).Invoke(null, new object[] { handler });
        }

        public static void DetachPropertyChangedEvent(Type staticType, PropertyChangedEventHandler handler)
        {
            ValidatePropertyClass(staticType);
            var eventInfo = staticType.GetEvent("PropertyChanged", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
            eventInfo.GetRemoveMethod(true).Invoke(null, new object[] { handler });
        }

        /// <summary>
        /// Either flag alone matches no members in a reflection lookup, so callers must add Public
        /// or NonPublic.
        /// </summary>
        public static BindingFlags GetBindingFlags(Type type)
        {
            return IsStaticClass(type) ? BindingFlags.Static : BindingFlags.Instance;
        }

        /// <summary>
        /// A depth-first sort that places every dependency before its dependents; the list is built
        /// eagerly. Example: A depends on B and B on C. Visiting A adds C, then B, then A, and the
        /// later visits of B and C are skipped, giving C, B, A. A cycle such as A to B to A throws.
        /// </summary>
        public static IEnumerable<UMPropertyDescriptor> TopologicalSort(IEnumerable<UMPropertyDescriptor> nodes, Func<UMPropertyDescriptor, IEnumerable<UMPropertyDescriptor>> dependencies)
        {
            var sorted = new List<UMPropertyDescriptor>();
            var visited = new Dictionary<UMPropertyDescriptor, bool>();

            foreach (var node in nodes)
            {
                Visit(node, dependencies, sorted, visited);
            }

            return sorted;
        }

        /// <summary>
        /// visited holds true while a node is on the current path and false once it is finished.
        /// Meeting a true entry again means a cycle; a false entry is skipped.
        /// </summary>
        private static void Visit<UMXPropertyDescriptor>(UMXPropertyDescriptor item, Func<UMXPropertyDescriptor, IEnumerable<UMXPropertyDescriptor>> getDependencies, List<UMXPropertyDescriptor> sorted, Dictionary<UMXPropertyDescriptor, bool> visited)
        {
            if (visited.TryGetValue(item, out var inProcess))
            {
                if (inProcess)
                {
                    throw new InvalidOperationException("CyclicDependency");
                }
            }
            else
            {
                visited[item] = true;

                var dependencies = getDependencies(item);
                if (dependencies != null)
                {
                    foreach (var dependency in dependencies)
                    {
                        Visit(dependency, getDependencies, sorted, visited);
                    }
                }
                // The node is cleared and appended only after all its dependencies are added, so
                // dependencies always come before it.
                visited[item] = false;
                sorted.Add(item);
            }
        }
    }
}
