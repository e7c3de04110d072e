/*
 * Reports the scopes that a type's properties affect. For each property marked with
 * ScopeAffectionAttribute (on the type or its base types), a change of that property hands one
 * ScopeAffectionInfo per attribute to the action. Methods marked with the attribute are reported
 * by PropertiesObject when their event dependency runs.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;

namespace Zenrovik.UModeler.Models
{
    /// <summary>
    /// Turns property changes of one instance into ScopeAffectionInfo reports for the scopes
    /// declared on those properties.
    /// </summary>
    internal class ScopeAffectionCollection : IDisposable
    {
        private readonly PropertyInstance instance;
        private readonly Action<ScopeAffectionInfo> action;
        /// <summary>
        /// Built once in the constructor; later changes to the attributes are not seen.
        /// </summary>
        private readonly Dictionary<string, List<ScopeAffectionInfo>> infosByPropertyName = new Dictionary<string, List<ScopeAffectionInfo>>();

        public ScopeAffectionCollection(Type type, PropertyInstance instance, Action<ScopeAffectionInfo> action)
        {
            this.instance = instance ?? throw new ArgumentNullException(nameof(instance));
            this.action = action ?? throw new ArgumentNullException(nameof(action));

            // Walks from the type up through parent collections; the as-cast ends the loop at a
            // null parent.
            for (var attributes = ScopeAffectionAttributeCollection.Get(type); attributes != null; attributes = attributes.Parent as ScopeAffectionAttributeCollection)
            {
                foreach ((ScopeAffectionAttribute attribute, MemberInfo memberInfo) in attributes)
                {
                    // Methods are skipped here and reported elsewhere.
                    if (memberInfo is PropertyInfo)
                    {
                        // A name declared with the attribute in both a type and its base shares
                        // one list, with the derived type's infos first because the walk starts at
                        // the type.
                        if (!infosByPropertyName.ContainsKey(memberInfo.Name))
                        {
                            infosByPropertyName.Add(memberInfo.Name, new List<ScopeAffectionInfo>());
                        }

                        infosByPropertyName[memberInfo.Name].Add(new ScopeAffectionInfo()
                        {
                            Scope = attribute.Scope,
                            IsLazy = attribute.IsLazy,
                            AdditionalCount = attribute.AdditionalCount
                        });
                    }
                }
            }

            // The handler is added only when there is something to report; Dispose checks the same
            // count so removal matches addition.
            if (infosByPropertyName.Count != 0)
            {
                this.instance.AddPropertyChangedEventHandler(Instance_PropertyChanged);
            }
        }

        public void Dispose()
        {
            if (infosByPropertyName.Count != 0)
            {
                instance.RemovePropertyChangedEventHandler(Instance_PropertyChanged);
            }
        }

        private void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The null check is needed because Dictionary.TryGetValue throws on a null key, and a
            // PropertyChanged with a null name is legal.
            if (e.PropertyName != null && infosByPropertyName.TryGetValue(e.PropertyName, out List<ScopeAffectionInfo> infos))
            {
                foreach (ScopeAffectionInfo info in infos)
                {
                    // One action call per attribute, in list order.
                    action(info);
                }
            }
        }
    }
}
