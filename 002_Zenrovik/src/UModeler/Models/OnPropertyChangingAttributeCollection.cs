/*
 * Keeps one collection per type, created on first request and cached. Each collection is linked to
 * the collection for its base type as its parent, so a chain runs up to a type with no base type.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.Models
{
    internal sealed class OnPropertyChangingAttributeCollection : OnPropertyEventAttributeCollection<OnPropertyChangingAttribute>
    {
        private OnPropertyChangingAttributeCollection(Type type, OnPropertyChangingAttributeCollection parent) 
            : base(type, parent)
        {
        }

        private static readonly Dictionary<Type, OnPropertyChangingAttributeCollection> instanceByType = new Dictionary<Type, OnPropertyChangingAttributeCollection>();

        public static OnPropertyChangingAttributeCollection Get(Type type)
        {
            if (!instanceByType.ContainsKey(type))
            {
                // The base type's collection is obtained first by recursion, so every ancestor is
                // cached before the type itself. A type with no base type gets a null parent.
                OnPropertyChangingAttributeCollection parent = type.BaseType != null ? Get(type.BaseType) : null;
                OnPropertyChangingAttributeCollection collection = new OnPropertyChangingAttributeCollection(type, parent);

                instanceByType.Add(type, collection);
            }

            return instanceByType[type];
        }
    }
}
