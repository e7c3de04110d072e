/*
 * Presents several property contexts as one object. Their change notices are raised again with the
 * group as sender, their descriptors are listed as a single property set, and owner lookups for a
 * descriptor are routed back to the context that holds it.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Zenrovik.UModeler.Models
{
    public class UMPropertyContextGroup : INotifyPropertyChanged, IDisposable, ICustomTypeDescriptor
    {
        private readonly UMPropertyContext[] contexts;
        private readonly IEnumerable<IGrouping<string, UMPropertyDescriptor>> grouping;
        private readonly Dictionary<UMPropertyDescriptor, UMPropertyContext> contextByDescriptor;

        static UMPropertyContextGroup()
        {
        }

        public UMPropertyContextGroup(params UMPropertyContext[] contexts)
        {
            var map = contexts.SelectMany(context => context.Descriptors, (context, descriptor) => new { Key = descriptor, Value = context });

            this.contexts = contexts;
            // This is a deferred query grouped by Category. It is evaluated only when enumerated
            // and reads the contexts array captured here.
            grouping = contexts.SelectMany(context => context.Descriptors, (context, descriptor) => new { context, descriptor })
                               .GroupBy(a => a.descriptor.Category, a => a.descriptor)
                               .Select(group => group);

            contextByDescriptor = map.ToDictionary(item => item.Key, item => item.Value);

            // Each context's notices reach the group from here on. Dispose must run to remove
            // these subscriptions.
            foreach (UMPropertyContext c in this.contexts)
            {
                c.PropertyChanged += Context_PropertyChanged;
            }
        }

        public UMPropertyContext[] Contexts => contexts;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Only unsubscribes from the contexts. The contexts themselves are not disposed.
        /// </summary>
        public void Dispose()
        {
            foreach (UMPropertyContext c in contexts)
            {
                c.PropertyChanged -= Context_PropertyChanged;
            }
        }

        private void Context_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            PropertyChanged?.Invoke(this, e);
        }

        private PropertyDescriptorCollection propertyDescriptorCollection;

        AttributeCollection ICustomTypeDescriptor.GetAttributes()
        {
            throw new NotImplementedException();
        }

        string ICustomTypeDescriptor.GetClassName()
        {
            return GetType().Name;
        }

        string ICustomTypeDescriptor.GetComponentName()
        {
            throw new NotImplementedException();
        }

        TypeConverter ICustomTypeDescriptor.GetConverter()
        {
            throw new NotImplementedException();
        }

        EventDescriptor ICustomTypeDescriptor.GetDefaultEvent()
        {
            throw new NotImplementedException();
        }

        PropertyDescriptor ICustomTypeDescriptor.GetDefaultProperty()
        {
            throw new NotImplementedException();
        }

        object ICustomTypeDescriptor.GetEditor(Type editorBaseType)
        {
            throw new NotImplementedException();
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents()
        {
            throw new NotImplementedException();
        }

        EventDescriptorCollection ICustomTypeDescriptor.GetEvents(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties()
        {
            // Built once from the descriptors of all contexts, in the order of the contexts array.
            if (this.propertyDescriptorCollection == null)
            {
                IEnumerable<UMPropertyDescriptor> descriptors = contexts.SelectMany(context => context.Descriptors, (context, descriptor) => descriptor);
                this.propertyDescriptorCollection = new PropertyDescriptorCollection(descriptors.ToArray());
            }

            return this.propertyDescriptorCollection;
        }

        PropertyDescriptorCollection ICustomTypeDescriptor.GetProperties(Attribute[] attributes)
        {
            throw new NotImplementedException();
        }

        object ICustomTypeDescriptor.GetPropertyOwner(PropertyDescriptor pd)
        {
            if (pd is UMPropertyDescriptor descriptor && contextByDescriptor.ContainsKey(descriptor))
            {
                // The cast reaches the context's explicit ICustomTypeDescriptor implementation,
                // which returns the context. A descriptor not found in the map falls back to the
                // group itself.
                ICustomTypeDescriptor ctd = contextByDescriptor[descriptor];
                if (ctd != null)
                {
                    return ctd.GetPropertyOwner(pd);
                }
            }

            return this;
        }
    }
}
