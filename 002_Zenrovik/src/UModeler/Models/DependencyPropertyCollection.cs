/*
 * Groups a type's dependency-property attributes into DependencyProperty objects, one per
 * attribute TypeId, and handles their refresh and disposal as a set. The constructor walks the
 * attribute collection for the type and then each Parent collection. It creates a
 * DependencyProperty the first time a TypeId appears and adds every attribute's order and member
 * to it. Initialize runs after construction to refresh the items, and Dispose releases each of
 * them. Indexing and enumeration expose the array built by the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

using Zenrovik.UModeler.Loggings;

namespace Zenrovik.UModeler.Models
{
    internal class DependencyPropertyCollection : IEnumerable<DependencyProperty>, IDisposable
    {
        /// <summary>
        /// Filled once by the constructor from the dictionary values and not replaced afterwards,
        /// so Count and the indexer keep describing the same set.
        /// </summary>
        private readonly DependencyProperty[] items;

        public DependencyPropertyCollection(Type type, PropertyInstance instance, Action<MemberInfo> action)
        {
            var attributes = DependencyPropertyAttributeCollection.Get(type);
            var dependencyProperties = new Dictionary<object, DependencyProperty>(attributes.Capacity);
            while (attributes != null)
            {
                foreach (var (dppAttribute, dppMemberInfo) in attributes)
                {
                    string sourceName = dppAttribute.SourceName;
                    string propertyName = dppAttribute.PropertyName;
                    Type staticType = dppAttribute.StaticType;
                    object typeId = dppAttribute.TypeId;
                    // Only the first attribute seen for a TypeId decides how its
                    // DependencyProperty is built. Later attributes with the same TypeId,
                    // including those from Parent collections, only add a member through Add
                    // below.
                    if (dependencyProperties.ContainsKey(typeId) == false)
                    {
                        // An attribute with a StaticType binds to that static class by property
                        // name alone; otherwise the source is looked up by sourceName on the given
                        // instance.
                        if (staticType != null)
                        {
                            dependencyProperties[typeId] = new DependencyProperty(new PropertyInstance(staticType), propertyName, action);
                        }
                        else
                        {
                            dependencyProperties[typeId] = new DependencyProperty(instance, sourceName, propertyName, action);
                        }
                    }

                    dependencyProperties[typeId].Add(dppAttribute.Order, dppMemberInfo);
                }

                // The as-cast yields null when Parent is not a
                // DependencyPropertyAttributeCollection, and that ends the walk.
                attributes = attributes.Parent as DependencyPropertyAttributeCollection;
            }

            this.items = dependencyProperties.Values.ToArray();
        }

        /// <summary>
        /// <see cref="UMPropertyAttribute.DepenencyProperties"/> 정보를 이용하여 종속 Property감지를 위한 사전 준비를 시작합니다.
        /// <para>'DependencyProperty'에 대한 참조가 'null'인 경우 'Refresh()'가 수행되지 않습니다.</para>
        /// </summary>
        public void Initialize()
        {
            foreach (var item in this.items)
            {
                // Field sources are always refreshed; a SourceInstance that is still null after
                // the refresh is only logged as a warning, not thrown.
                if (item.SourceMemberInfo is FieldInfo)
                {
                    item.Refresh();
                    if (item.SourceInstance == null)
                    {
                        UMLogger.Warning("alkdfjaldskjflaskdjf");
                    }
                }
                else if (item.SourceMemberInfo is PropertyInfo propertyInfo)
                {
                    // Property sources are refreshed only when read-only, for example a get-only
                    // property. A property with a setter, or a source that is neither a field nor
                    // a property, is left untouched.
                    if (propertyInfo.CanRead && propertyInfo.CanWrite == false)
                    {
                        item.Refresh();
                    }
                }
            }
        }

        public void Dispose()
        {
            foreach (var item in this.items)
            {
                item.Dispose();
            }
        }

        public int Count => this.items.Length;
        public DependencyProperty this[int index] => this.items[index];

        #region IEnumerable

        IEnumerator<DependencyProperty> IEnumerable<DependencyProperty>.GetEnumerator()
        {
            foreach (var item in this.items)
            {
                yield return item;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (var item in this.items)
            {
                yield return item;
            }
        }

        #endregion
    }
}
