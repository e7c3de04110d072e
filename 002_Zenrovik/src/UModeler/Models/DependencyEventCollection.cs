/*
 * Builds the dependency events for a type and owns them. It walks a
 * DependencyEventAttributeCollection chain from the type up through its parents and merges the
 * attributes into one DependencyEvent per TypeId. Each event listens on either a static source
 * type or a named source of the given PropertyInstance, and reports to the supplied action with a
 * member and its arguments. The expected order is the constructor, then Initialize to refresh the
 * sources, then Dispose to release every event.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    internal class DependencyEventCollection : IEnumerable<DependencyEvent>, IDisposable
    {
        private readonly DependencyEvent[] items;

        public DependencyEventCollection(Type type, PropertyInstance instance, Action<MemberInfo, object[]> action)
        {
            var attributes = DependencyEventAttributeCollection.Get(type);

            // Events are keyed by attribute.TypeId, so attributes sharing one TypeId on this type
            // and its ancestors share one DependencyEvent; the first one met, at the most derived
            // level, picks the source.
            Dictionary<object, DependencyEvent> eventByIdAndSource = new Dictionary<object, DependencyEvent>(attributes.Capacity);
            while (attributes != null)
            {
                foreach ((DependencyEventAttribute attribute, MemberInfo memberInfo) in attributes)
                {
                    string sourceName = attribute.SourceName;
                    string eventName = attribute.EventName;
                    Type sourceStaticType = attribute.StaticType;

                    object group = attribute.TypeId;
                    if (!eventByIdAndSource.ContainsKey(group))
                    {
                        if (sourceStaticType != null)
                        {
                            eventByIdAndSource[group] = new DependencyEvent(new SourceInstance(sourceStaticType), eventName, action);
                        }
                        else
                        {
                            eventByIdAndSource[group] = new DependencyEvent(instance, sourceName, eventName, action);
                        }
                    }

                    // Every attribute, including the one that created the event, registers its
                    // member under its own Order.
                    eventByIdAndSource[group].Add(attribute.Order, memberInfo);
                }

                // The loop ends when the parent is null or is not a
                // DependencyEventAttributeCollection.
                attributes = attributes.Parent as DependencyEventAttributeCollection;
            }

            items = eventByIdAndSource.Values.ToArray();
        }

        /// <summary>
        /// Refreshes only events whose source is a field or a read-only property; sources on
        /// writable properties or other members are left alone here.
        /// </summary>
        public void Initialize()
        {
            foreach (DependencyEvent dependencyEvent in items)
            {
                if (dependencyEvent.SourceMemberInfo is FieldInfo)
                {
                    dependencyEvent.Refresh();
                }
                else if (dependencyEvent.SourceMemberInfo is PropertyInfo propertyInfo && propertyInfo.CanRead && !propertyInfo.CanWrite)
                {
                    dependencyEvent.Refresh();
                }
            }
        }

        public void Dispose()
        {
            foreach (DependencyEvent dependencyEvent in items)
            {
                dependencyEvent.Dispose();
            }
        }

        public int Count => items.Length;

        public DependencyEvent this[int index] => items[index];

        /// <summary>
        /// Both enumerators yield the array built in the constructor, in the order of the
        /// dictionary's values.
        /// </summary>
        IEnumerator<DependencyEvent> IEnumerable<DependencyEvent>.GetEnumerator()
        {
            foreach (DependencyEvent dependencyEvent in items)
            {
                yield return dependencyEvent;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            foreach (DependencyEvent dependencyEvent in items)
            {
                yield return dependencyEvent;
            }
        }
    }
}
