/*
 * Builds item containers for an ItemsControl. CreateContainer asks the overridable OnCreate
 * factory for an element: a new ContentControl by default, or a new T in the generic subclass. It
 * then applies every property value recorded through the indexer to that element. Initialize and
 * Release only forward to hooks that subclasses may override, so any per-item setup or cleanup
 * lives in those overrides.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Controls
{
    public abstract class ContainerTemplate
    {
        private readonly SetterCollection setters;

        /// <summary>
        /// The parameterless constructor uses FrameworkElement as the element type of the setter
        /// collection.
        /// </summary>
        protected ContainerTemplate()
            : this(typeof(FrameworkElement))
        {
        }

        private readonly Dictionary<object, FrameworkElement> containerByItem = new Dictionary<object, FrameworkElement>();
        private readonly object key = new object();

        protected ContainerTemplate(Type elementType)
        {
            this.setters = new SetterCollection(elementType, this.key);
        }

        public object this[UIElementProperty property]
        {
            // The indexer is set-only. Each assignment records a setter that is applied to every
            // container created afterwards, but not to containers that already exist.
            set { this.setters.Add(new UIElementPropertySetter(property, value)); }
        }

        protected virtual FrameworkElement OnCreate(ItemsControl itemsControl, object item)
        {
            return new ContentControl();
        }

        protected virtual void OnInitialize(ItemsControl itemsControl, FrameworkElement container, object item)
        {
        }

        protected virtual void OnRelease(ItemsControl itemsControl, FrameworkElement container, object item)
        {
        }

        internal FrameworkElement CreateContainer(ItemsControl itemsControl, object item)
        {
            return this.CreateInstance(itemsControl, item);
        }

        internal void Initialize(ItemsControl itemsControl, FrameworkElement container, object item)
        {
            this.OnInitialize(itemsControl, container, item);
        }

        internal void Release(ItemsControl itemsControl, FrameworkElement container, object item)
        {
            this.OnRelease(itemsControl, container, item);
        }

        private FrameworkElement CreateInstance(ItemsControl itemsControl, object item)
        {
            FrameworkElement instance = this.OnCreate(itemsControl, item);

            // Setters run after OnCreate, so a value recorded here replaces any value the factory
            // gave the same property.
            foreach (UIElementPropertySetter setter in this.setters)
            {
                instance[setter.Property] = setter.Value;
            }

            return instance;
        }
    }

    public class ContainerTemplate<T> : ContainerTemplate
        where T : FrameworkElement
    {
        public ContainerTemplate()
            : base(typeof(T))
        {
        }

        protected override FrameworkElement OnCreate(ItemsControl itemsControl, object item)
        {
            // Activator.CreateInstance<T> needs a public parameterless constructor on T and throws
            // MissingMethodException at run time if there is none.
            return Activator.CreateInstance<T>();
        }
    }
}
