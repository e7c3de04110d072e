/*
 * Caches one ScopeAffectionAttributeCollection per type, each linked to the collection of its base
 * type. It also adds a check: a method carrying ScopeAffectionAttribute must also carry
 * DependencyEventAttribute, because PropertiesObject raises a method's scope affections only after
 * a dependency event invokes it.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal sealed class ScopeAffectionAttributeCollection : DependencyAttributeCollectionBase<ScopeAffectionAttribute>
    {
        private static readonly Dictionary<Type, ScopeAffectionAttributeCollection> instanceByType = new Dictionary<Type, ScopeAffectionAttributeCollection>();

        private ScopeAffectionAttributeCollection(Type type, ScopeAffectionAttributeCollection parent)
            : base(type, parent)
        {
        }

        /// <summary>
        /// Base types are built first by recursion; repeated calls return the cached instance.
        /// </summary>
        public static ScopeAffectionAttributeCollection Get(Type type)
        {
            if (!instanceByType.ContainsKey(type))
            {
                ScopeAffectionAttributeCollection parent = type.BaseType == null ? null : Get(type.BaseType);
                ScopeAffectionAttributeCollection instance = new ScopeAffectionAttributeCollection(type, parent);
                instanceByType.Add(type, instance);
            }

            return instanceByType[type];
        }

        /// <summary>
        /// Only methods are checked; properties with ScopeAffectionAttribute need no
        /// DependencyEventAttribute here. The check fails with a ValidationException that names the
        /// method by its declaring type's full name.
        /// </summary>
        protected override void OnValidate(ScopeAffectionAttribute attribute, MemberInfo memberInfo)
        {
            if (memberInfo is MethodInfo mi)
            {
                string methodName = mi.DeclaringType.FullName + "." + mi.Name;
                DependencyEventAttribute[] attributes = Attribute.GetCustomAttributes(mi, typeof(DependencyEventAttribute)) as DependencyEventAttribute[];
                if (attributes.Length == 0)
                {
                    throw new ValidationException($"Method '{methodName}' does not have Attribute '{nameof(DependencyEventAttribute)}'.");
                }
            }
        }
    }
}
