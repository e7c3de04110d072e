/*
 * Keeps the DependencyEventAttributes of one type, one collection per type, linked to the
 * collection of its base type as parent. A source named by an attribute must be a property of the
 * type or a readonly field marked with DependencySource. A method that follows an event takes no
 * parameters, or the event's sender and arguments, and returns void.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Holds the validated event-dependency attributes of one type; instances come only from Get,
    /// since the constructor is private, so each type has a single shared collection.
    /// </summary>
    internal sealed class DependencyEventAttributeCollection : DependencyAttributeCollectionBase<DependencyEventAttribute>
    {
        /// <summary>
        /// One collection per type, added on the first Get for that type and never removed here.
        /// </summary>
        private static readonly Dictionary<Type, DependencyEventAttributeCollection> instanceByType = new Dictionary<Type, DependencyEventAttributeCollection>();

        private DependencyEventAttributeCollection(Type type, DependencyEventAttributeCollection parent)
            : base(type, parent)
        {
        }

        /// <summary>
        /// Returns the cached collection for the type, creating it and every missing collection up
        /// its base-type chain first.
        /// </summary>
        public static DependencyEventAttributeCollection Get(Type type)
        {
            if (!instanceByType.ContainsKey(type))
            {
                // Recursing before construction makes sure the parent exists when the child is
                // built; for example Get(Derived) calls Get(Base), then Get(object), whose
                // BaseType is null, so the chain ends with a null parent.
                DependencyEventAttributeCollection parent = type.BaseType == null ? null : Get(type.BaseType);
                DependencyEventAttributeCollection instance = new DependencyEventAttributeCollection(type, parent);
                instanceByType.Add(type, instance);
            }

            return instanceByType[type];
        }

        /// <summary>
        /// Checks one attribute on one member and throws ValidationException at the first rule it
        /// breaks.
        /// </summary>
        protected override void OnValidate(DependencyEventAttribute attribute, MemberInfo memberInfo)
        {
            // The source is looked up on the member's declaring type, and with these flags a
            // private field declared in a base class of that type is not found.
            Type objectType = memberInfo.DeclaringType;
            BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

            // An empty SourceName or a StaticType names a source that is not a member of the
            // instance, so neither is checked here.
            if (attribute.StaticType == null && attribute.SourceName != string.Empty)
            {
                // A field of that name wins; the property lookup runs only when no such field
                // exists.
                FieldInfo fieldInfo = objectType.GetField(attribute.SourceName, flags);
                if (fieldInfo != null)
                {
                    string fullName = $"{fieldInfo.DeclaringType.FullName}.{fieldInfo.Name}";
                    if (!fieldInfo.IsInitOnly)
                    {
                        throw new ValidationException($"Field '{fullName}' must be readonly.");
                    }

                    if (Attribute.GetCustomAttribute(fieldInfo, typeof(DependencySourceAttribute)) == null)
                    {
                        throw new ValidationException($"Field '{fullName}' does not have Attribute '{typeof(DependencySourceAttribute)}' defined.");
                    }
                }
                else if (objectType.GetProperty(attribute.SourceName, flags) == null)
                {
                    throw new ValidationException($"Property or Field '{attribute.SourceName}' not found for Type '{objectType.FullName}'.");
                }
            }

            // Only methods have a signature to check; attributed properties pass once the source
            // checks succeed.
            if (memberInfo is MethodInfo methodInfo)
            {
                string name = $"{methodInfo.DeclaringType.FullName}.{methodInfo.Name}";
                int count = methodInfo.GetParameters().Length;
                // The parameter types are not checked, only the count: a handler taking (sender,
                // args) passes, one taking just args fails.
                if (count != 0 && count != 2)
                {
                    throw new ValidationException($"Method '{name}' must have 0 or 2 parameters.");
                }

                if (methodInfo.ReturnType != typeof(void))
                {
                    throw new ValidationException($"Method '{name}' must have a return type of '{typeof(void)}'.");
                }
            }
        }
    }
}
