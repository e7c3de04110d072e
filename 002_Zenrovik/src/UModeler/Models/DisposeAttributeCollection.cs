/*
 * Disposes the members of an object whose ManagedAttribute has CanDispose set, starting at the
 * object's type and walking up through its base types. One collection is cached per type and
 * linked to its base type's collection, so Invoke handles the derived type first and then each
 * base. Within a type, entries run from last to first. Marked methods are called with no
 * arguments, and marked fields have their values disposed, either whole or element by element for
 * lists and arrays. Validation limits which fields and methods may carry the attribute.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models
{
    internal sealed class DisposeAttributeCollection : DependencyAttributeCollectionBase<ManagedAttribute>
    {
        /// <summary>
        /// Cache shared by all callers, holding one entry per type, created on first request.
        /// </summary>
        private static readonly Dictionary<Type, DisposeAttributeCollection> instanceByType = new Dictionary<Type, DisposeAttributeCollection>();

        private DisposeAttributeCollection(Type type, DisposeAttributeCollection parent)
            : base(type, parent) { }

        public static DisposeAttributeCollection Get(Type type)
        {
            if (!instanceByType.ContainsKey(type))
            {
                // The recursion builds and caches every ancestor first, stopping at a type with no
                // base type, so the parent chain is complete before this entry is added.
                var parent = type.BaseType != null ? Get(type.BaseType) : null;
                var instance = new DisposeAttributeCollection(type, parent);
                instanceByType.Add(type, instance);
            }

            return instanceByType[type];
        }

        public static void Invoke(PropertyInstance instance)
        {
            // Derived before base: for B deriving from A, B's members are disposed before A's. The
            // loop ends when Parent is null or is not a DisposeAttributeCollection.
            for (var dependencyCollection = Get(instance.Type); dependencyCollection != null; dependencyCollection = dependencyCollection.Parent as DisposeAttributeCollection)
            {
                dependencyCollection.InvokeMethod(instance);
            }
        }

        /// <summary>
        /// Reports the attribute's CanDispose flag, so only attributes that allow disposal qualify.
        /// </summary>
        protected override bool Predicate(ManagedAttribute attribute)
        {
            return attribute.CanDispose;
        }

        /// <summary>
        /// Fields and methods are checked; any other member kind passes unchecked.
        /// </summary>
        protected override void OnValidate(ManagedAttribute attribute, MemberInfo memberInfo)
        {
            if (memberInfo is FieldInfo fieldInfo)
            {
                ValidateFieldInfo(attribute, fieldInfo);
            }
            else if (memberInfo is MethodInfo methodInfo)
            {
                ValidateMethodInfo(attribute, methodInfo);
            }
        }

        private static void ValidateFieldInfo(ManagedAttribute attribute, FieldInfo fieldInfo)
        {
            var fieldType = fieldInfo.FieldType;
            var propertyName = fieldInfo.DeclaringType.FullName + "." + fieldInfo.Name;
            var attributeName = attribute.GetType().Name;

            // Arrays are tested first even though they also implement IList: Stream[] passes and
            // int[] fails.
            if (fieldType.IsArray)
            {
                var elementType = fieldType.GetElementType();
                if (!typeof(IDisposable).IsAssignableFrom(elementType))
                {
                    throw new ValidationException($"Field '{propertyName}' is an array, but ElementType '{elementType}' is not of type '{typeof(IList<IDisposable>)}', so Attribute '{attributeName}' is not available.");
                }
            }
            else if (typeof(IList).IsAssignableFrom(fieldType) && !typeof(IDisposable).IsAssignableFrom(fieldType))
            {
                // A list that is itself disposable skips this branch and is accepted by the final
                // check. Example: List<Stream> passes with its single type argument, while
                // ArrayList fails with none.
                if (fieldType.GenericTypeArguments.Length != 1)
                {
                    throw new ValidationException($"Field '{propertyName}' does not have a GenericType of 1, so Attribute '{attributeName}' is not available.");
                }

                if (!typeof(IDisposable).IsAssignableFrom(fieldType.GenericTypeArguments[0]))
                {
                    throw new ValidationException($"Field '{propertyName}' 's GenericType '{fieldType.GenericTypeArguments[0]}' is not of type '{typeof(IList<IDisposable>)}', so Attribute '{attributeName}' is not available.");
                }
            }
            else if (!typeof(IDisposable).IsAssignableFrom(fieldType))
            {
                throw new ValidationException($"Field '{propertyName}' does not implement Interface '{typeof(IDisposable)}', so Attribute '{attributeName}' is not available.");
            }

            // Every accepted field must also be readonly, whichever branch it passed.
            if (!fieldInfo.IsInitOnly)
            {
                throw new ValidationException($"Field '{propertyName}' is not read-only, so Attribute '{attributeName}' is not available.");
            }
        }

        private static void ValidateMethodInfo(ManagedAttribute attribute, MethodInfo methodInfo)
        {
            var parameterInfoArray = methodInfo.GetParameters();
            var propertyName = methodInfo.DeclaringType.FullName + "." + methodInfo.Name;

            // Disposal methods are called without arguments and their result is not used, hence
            // the parameterless void rule.
            if (parameterInfoArray.Length != 0)
            {
                throw new ValidationException($"Method '{propertyName}' must have 0 parameters.");
            }

            if (methodInfo.ReturnType != typeof(void))
            {
                throw new ValidationException($"Method '{propertyName}' must have a return type of '{typeof(void)}'.");
            }
        }

        private void InvokeMethod(PropertyInstance instance)
        {
            // Reverse index order disposes the last-registered member first.
            for (var index = Count - 1; index >= 0; index--)
            {
                var memberInfo = this[index].Item2;
                InvokeMethod(instance, memberInfo);
            }
        }

        private void InvokeMethod(PropertyInstance instance, MemberInfo memberInfo)
        {
            if (memberInfo is MethodInfo methodInfo)
            {
                instance.Invoke(methodInfo, Array.Empty<object>());
            }
            else if (memberInfo is FieldInfo fieldInfo)
            {
                var memberName = fieldInfo.DeclaringType.FullName + "." + fieldInfo.Name;
                var value = instance.GetValue(fieldInfo);

                // The order of tests matters: a value that is itself IDisposable is disposed once
                // as a whole, even if it is also a list, and its elements are left to it.
                if (value is IDisposable disposable)
                {
                    disposable.Dispose();
                }
                else if (value is IList<IDisposable> disposables)
                {
                    // Arrays of a disposable element type arrive here through array covariance,
                    // for example a Stream[] viewed as IList<IDisposable>; a List<Stream> does
                    // not, and falls to the non-generic branch below.
                    for (var index = 0; index < disposables.Count; index++)
                    {
                        var element = disposables[index];
                        if (element != null)
                        {
                            element.Dispose();
                        }
                        else
                        {
                            UMLogger.Warning($"The '{index}'th value '{value}' of Field '{memberName}' is null.");
                        }
                    }
                }
                else if (value is IList list)
                {
                    // For mixed or non-generic lists each element is handled on its own, so a null
                    // or non-disposable element is logged and the other elements are still
                    // disposed.
                    for (var index = 0; index < list.Count; index++)
                    {
                        var element = list[index];
                        if (element is IDisposable elementDisposable)
                        {
                            elementDisposable.Dispose();
                        }
                        else if (element == null)
                        {
                            UMLogger.Warning($"The '{index}'th value '{value}' of Field '{memberName}' is null.");
                        }
                        else
                        {
                            UMLogger.Error($"The '{index}' th value '{value}' of Field '{memberName}' does not implement Interface '{typeof(IDisposable).Name}'.");
                        }
                    }
                }
                else if (value == null)
                {
                    // Null and non-disposable field values are logged rather than thrown, so
                    // disposal of the remaining members continues.
                    UMLogger.Warning($"Field '{memberName}' is null.");
                }
                else
                {
                    UMLogger.Error($"Field '{memberName}' does not implement Interface '{typeof(IDisposable).Name}'.");
                }
            }
        }
    }
}
