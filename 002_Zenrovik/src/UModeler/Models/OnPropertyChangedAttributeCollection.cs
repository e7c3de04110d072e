/*
 * Caches one collection of OnPropertyChanged attributes per type. The base type's collection is
 * built first, so each parent link follows the inheritance chain.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.Models
{
    internal sealed class OnPropertyChangedAttributeCollection : OnPropertyEventAttributeCollection<OnPropertyChangedAttribute>
    {

        static readonly Dictionary<Type, OnPropertyChangedAttributeCollection> instanceByType = new Dictionary<Type, OnPropertyChangedAttributeCollection>();

        private OnPropertyChangedAttributeCollection(Type type, OnPropertyChangedAttributeCollection parent) : base(type, parent)
        {
        }

        public static OnPropertyChangedAttributeCollection Get(Type type)
        {
            // With Derived : Base, Get(Derived) creates the collections for object, then Base,
            // then Derived, giving Derived Depth 2; later calls return the cached instance.
            if (!instanceByType.ContainsKey(type))
            {
                var baseType = type.BaseType != null ? Get(type.BaseType) : null;
                var attributeSetter = new OnPropertyChangedAttributeCollection(type, baseType);
                instanceByType.Add(type, attributeSetter);
            }
            return instanceByType[type];
        }
    }
}
