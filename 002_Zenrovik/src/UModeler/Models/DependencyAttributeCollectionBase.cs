/*
 * Gathers, for one type, the attributes of kind A on its own members of kind M, and keeps the
 * accepted (attribute, member) pairs sorted by the attribute's Order. The static constructor reads
 * A's AttributeUsage once per closed generic type to learn which member kinds A may target, and
 * the predicates use that to filter members. The instance constructor validates each pair through
 * the Predicate and OnValidate hooks. It also links to a parent collection, such as the base
 * type's collection that OnPropertyChangedAttributeCollection passes in, so Capacity and Depth
 * accumulate up the chain.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models
{
    internal abstract partial class DependencyAttributeCollectionBase<A, M> : IEnumerable<(A Attribute, M MemberInfo)>
        where A : DependencyAttributeBase
        where M : MemberInfo
    {
        /// <summary>
        /// Stays All when A carries no AttributeUsage; there is one value per closed generic type,
        /// shared by all its instances.
        /// </summary>
        protected static readonly AttributeTargets attributeTargets = AttributeTargets.All;
        private static readonly A[] emptyAttributes = new A[0];

        private readonly (A Attribute, M MemberInfo)[] items;
        private readonly Dictionary<M, A[]> attributesByMemberInfo;

        static DependencyAttributeCollectionBase()
        {
            var attributeUsageAttribute = Attribute.GetCustomAttribute(typeof(A), typeof(AttributeUsageAttribute), true) as AttributeUsageAttribute;
            if (attributeUsageAttribute != null)
            {
                attributeTargets = attributeUsageAttribute.ValidOn;
            }
        }

        protected DependencyAttributeCollectionBase(Type type, DependencyAttributeCollectionBase<A, M> parent)
        {
            if (type == null) throw new ArgumentNullException(nameof(type));

            // Static classes are scanned for static members and other types for instance members.
            // DeclaredOnly keeps inherited members out, so each type in a hierarchy covers only
            // its own members.
            var bindingFlags = (UMUtility.IsStaticClass(type) ? BindingFlags.Static : BindingFlags.Instance) | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            var memberInfos = CreateMemberInfos(type, bindingFlags);
            var attributesByMemberInfo = new Dictionary<M, A[]>(memberInfos.Length);
            var keyList = new List<M>(memberInfos.Length);
            int attributeCount = 0;
            foreach (var memberInfo in memberInfos)
            {
                var attributes = Attribute.GetCustomAttributes(memberInfo, typeof(A)) as A[];
                // Members without an A attribute are left out of both the map and MemberInfos.
                if (attributes.Length != 0)
                {
                    attributesByMemberInfo.Add(memberInfo, attributes);
                    attributeCount += attributes.Length;
                    keyList.Add(memberInfo);
                }
            }

            var itemList = new List<(A Attribute, M MemberInfo)>(attributeCount);
            foreach (var item in attributesByMemberInfo)
            {
                var memberInfo = item.Key;
                foreach (var attribute in item.Value)
                {
                    // A pair that fails validation is left out of items, but its member and all of
                    // its attributes stay in the map and in MemberInfos.
                    if (Validate(attribute, memberInfo))
                    {
                        itemList.Add((attribute, memberInfo));
                    }
                }
            }

            Type = type;
            // OrderBy is stable, so pairs with equal Order keep the order in which they were
            // gathered.
            this.items = itemList.OrderBy(item => item.Attribute.Order).ToArray();
            this.attributesByMemberInfo = attributesByMemberInfo;
            MemberInfos = keyList.ToArray();
            Parent = parent;
            // A base collection with 2 pairs and a derived one with 3 give the derived collection
            // Capacity 5 and Depth 1; a collection with no parent has Depth 0.
            Capacity = items.Length + (parent != null ? parent.Capacity : 0);
            Depth = parent != null ? parent.Depth + 1 : 0;
        }

        protected DependencyAttributeCollectionBase(Type type) : this(type, null)
        { }

        protected abstract void OnValidate(A attribute, M memberInfo);

        public DependencyAttributeCollectionBase<A, M> Parent { get; }
        public Type Type { get; }
        public int Count => items.Length;
        public int Capacity { get; }
        public int Depth { get; }

        public (A Attribute, M MemberInfo) this[int index] => items[index];

        public M[] MemberInfos { get; }

        protected static bool MethodPredicate(MethodInfo methodInfo)
        {
            if (methodInfo.IsSpecialName) return false;
            // Overrides, whose base definition is declared on another type, are skipped, so a
            // virtual method is picked up only on the type that first declares it. Special-name
            // methods such as property accessors are skipped too.
            if (methodInfo.IsVirtual && methodInfo.GetBaseDefinition().DeclaringType != methodInfo.DeclaringType) return false;
            return attributeTargets.HasFlag(AttributeTargets.Method);
        }

        protected virtual bool Predicate(MemberInfo memberInfo)
        {
            if (memberInfo is MethodInfo methodInfo) return MethodPredicate(methodInfo);
            // Members other than methods, properties and fields, such as events and constructors,
            // are rejected.
            if (memberInfo is PropertyInfo) return attributeTargets.HasFlag(AttributeTargets.Property);
            if (memberInfo is FieldInfo) return attributeTargets.HasFlag(AttributeTargets.Field);
            return false;
        }

        /// <summary>
        /// Hook for rejecting an attribute before OnValidate runs; the default accepts every
        /// attribute.
        /// </summary>
        protected virtual bool Predicate(A attribute)
        {
            return true;
        }

        private bool Validate(A attribute, M memberInfo)
        {
            try
            {
                if (!Predicate(attribute)) return false;
                OnValidate(attribute, memberInfo);
                return true;
            }
            catch (Exception e)
            {
                UMLogger.ErrorException(e);
                return false;
            }
        }

        /// <summary>
        /// Enumeration yields only the validated pairs, in Order sequence.
        /// </summary>
        IEnumerator<(A Attribute, M MemberInfo)> IEnumerable<(A Attribute, M MemberInfo)>.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in items)
            {
                yield return item;
            }
        }
    }

    /// <summary>
    /// Fixes M to MemberInfo for collections that mix methods, properties and fields.
    /// </summary>
    internal abstract class DependencyAttributeCollectionBase<A> : DependencyAttributeCollectionBase<A, MemberInfo>
        where A : DependencyAttributeBase
    {
        protected DependencyAttributeCollectionBase(Type type) : base(type) { }
        protected DependencyAttributeCollectionBase(Type type, DependencyAttributeCollectionBase<A, MemberInfo> parent) : base(type, parent)
        { }
    }

}
