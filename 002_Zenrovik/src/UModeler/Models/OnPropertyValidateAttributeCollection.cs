/*
 * Keeps one OnPropertyValidateAttributeCollection per type in a static dictionary, with each
 * collection linked to its base type's collection as its parent. Callers such as PropertiesObject
 * walk Parent from a type up to its root base.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.Models
{
    internal sealed class OnPropertyValidateAttributeCollection : OnPropertyEventAttributeCollection<OnPropertyValidateAttribute>
    {
        private static readonly Dictionary<Type, OnPropertyValidateAttributeCollection> instanceByType = new Dictionary<Type, OnPropertyValidateAttributeCollection>();

        private OnPropertyValidateAttributeCollection(Type type, OnPropertyValidateAttributeCollection parent)
            : base(type, parent)
        {
        }

        /// <summary>
        /// Recurses into BaseType first, so the parent exists before the child is built; later
        /// calls for the same type return the cached instance.
        /// </summary>
        public static OnPropertyValidateAttributeCollection Get(Type type)
        {
            if (!instanceByType.ContainsKey(type))
            {
                OnPropertyValidateAttributeCollection parent = type.BaseType == null ? null : Get(type.BaseType);
                OnPropertyValidateAttributeCollection instance = new OnPropertyValidateAttributeCollection(type, parent);
                instanceByType.Add(type, instance);
            }

            return instanceByType[type];
        }
    }
}
