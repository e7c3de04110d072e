/*
 * Creates and recycles the visual content of a ContentControl's template. Create returns the
 * element Destroy last stored for the same control, if any, and otherwise calls OnCreate. Either
 * way it removes the stored entry and clears that control's named-child cache. On first use for a
 * control, Find builds a name-to-element map by walking the control's visual children, keeping
 * named elements whose TemplatedParent is that control. The walk does not descend into views,
 * items controls or presenters. The generic subclass fixes the control type, and its static Create
 * wraps a delegate as a template.
 */
using System;
using System.Collections.Generic;

namespace Zenrovik.UModeler.UI.Controls
{
    public abstract class ContentTemplate
    {
        /// <summary>
        /// Per-control map of named template parts, filled lazily by Find and discarded by Create
        /// so a rebuilt tree is scanned again.
        /// </summary>
        private readonly Dictionary<ContentControl, ChildCollection> childsByParent = new Dictionary<ContentControl, ChildCollection>();
        /// <summary>
        /// Holds at most one destroyed element per control, waiting for reuse by Create.
        /// </summary>
        private readonly Dictionary<ContentControl, FrameworkElement> contentByParent = new Dictionary<ContentControl, FrameworkElement>();

        public Type ElementType { get; } = typeof(ContentControl);

        protected ContentTemplate(Type elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            // Example: typeof(string) is rejected with ArgumentException, while ContentControl or
            // any subclass of it is accepted.
            if (!typeof(ContentControl).IsAssignableFrom(elementType))
            {
                throw new ArgumentException(string.Format("'{0}' must be a derived class of '{1}'.", elementType, nameof(ContentControl)), nameof(elementType));
            }

            this.ElementType = elementType;
            this.Resources = new ResourceDictionary(this);
        }

        /// <summary>
        /// The map is built once per control and reused until Create clears it, so elements named
        /// after that first scan are not found. A null control or name makes the dictionary lookups
        /// throw ArgumentNullException.
        /// </summary>
        public FrameworkElement Find(ContentControl contentControl, string name)
        {
            if (!this.childsByParent.ContainsKey(contentControl))
            {
                this.childsByParent.Add(contentControl, CollectRecursive(contentControl, contentControl));
            }

            ChildCollection childs = this.childsByParent[contentControl];
            if (childs.ContainsKey(name))
            {
                return childs[name];
            }

            return null;
        }

        public ResourceDictionary Resources { get; }

        /// <summary>
        /// A missing key and a key stored with a null value both return null.
        /// </summary>
        public object FindResource(object key)
        {
            if (this.Resources.ContainsKey(key))
            {
                return this.Resources[key];
            }

            return null;
        }

        protected virtual void OnDestroy(ContentControl templatedParent, FrameworkElement frameworkElement)
        {
        }

        protected abstract FrameworkElement OnCreate(ContentControl templatedParent);

        internal FrameworkElement Create(ContentControl templatedParent)
        {
            if (templatedParent == null)
            {
                throw new ArgumentNullException(nameof(templatedParent));
            }

            try
            {

                // Example: after Destroy(c, e), Create(c) returns e without calling OnCreate; a
                // second Create(c) calls OnCreate again.
                if (!this.contentByParent.ContainsKey(templatedParent))
                {
                    this.contentByParent.Add(templatedParent, this.OnCreate(templatedParent));
                }

                FrameworkElement content = this.contentByParent[templatedParent];
                // Removing the entry hands each stored element out only once.
                this.contentByParent.Remove(templatedParent);

                return content;
            }
            finally
            {
                // Runs even when OnCreate throws, so a stale part map never outlives a Create
                // call.
                this.childsByParent.Remove(templatedParent);
            }
        }

        internal void Destroy(ContentControl templatedParent, FrameworkElement frameworkElement)
        {
            this.OnDestroy(templatedParent, frameworkElement);
            // Dictionary.Add throws ArgumentException if an element is already stored for this
            // control, that is, when Destroy is called twice without a Create in between.
            this.contentByParent.Add(templatedParent, frameworkElement);
        }

        /// <summary>
        /// The templated parent and the control passed here are the same object; only elements
        /// whose TemplatedParent equals it are recorded.
        /// </summary>
        private static ChildCollection CollectRecursive(FrameworkElement templatedParent, ContentControl contentControl)
        {
            ChildCollection childs = new ChildCollection();

            foreach (FrameworkElement item in contentControl.VisualChilds)
            {
                CollectRecursive(templatedParent, childs, item);
            }

            return childs;
        }

        private static void CollectRecursive(FrameworkElement templatedParent, ChildCollection childs, FrameworkElement frameworkElement)
        {
            if ((frameworkElement.Name != string.Empty) && (frameworkElement.TemplatedParent == templatedParent))
            {
                // Two owned elements with the same name make Add throw ArgumentException.
                childs.Add(frameworkElement.Name, frameworkElement);
            }

            // The element itself can still be recorded, but its subtree is not searched, because
            // views, items controls and presenters hold content that is not part of this template.
            if (frameworkElement is Views.ViewBase || frameworkElement is ItemsControl || frameworkElement is ContentPresenter)
            {
                return;
            }

            foreach (FrameworkElement item in frameworkElement.VisualChilds)
            {
                CollectRecursive(templatedParent, childs, item);
            }
        }

        private class ChildCollection : Dictionary<string, FrameworkElement>
        {
            public ChildCollection()
            {
            }
        }
    }

    public abstract class ContentTemplate<T> : ContentTemplate
        where T : ContentControl
    {
        public ContentTemplate()
            : base(typeof(T))
        {
        }

        /// <summary>
        /// Returns a template that calls the delegate for each new element; a null delegate throws
        /// ArgumentNullException.
        /// </summary>
        public static ContentTemplate<T> Create(ContentTemplateCreator<T> creator)
        {
            return new ContentTemplateInternal<T>(creator);
        }

        protected sealed override FrameworkElement OnCreate(ContentControl templatedParent)
        {
            // A control that is not a T reaches OnCreateTemplate as null.
            return this.OnCreateTemplate(templatedParent as T);
        }

        protected abstract FrameworkElement OnCreateTemplate(T templatedParent);
    }

    internal sealed class ContentTemplateInternal<T> : ContentTemplate<T>
        where T : ContentControl
    {
        private readonly ContentTemplateCreator<T> creator;

        public ContentTemplateInternal(ContentTemplateCreator<T> creator)
        {
            this.creator = creator ?? throw new ArgumentNullException(nameof(creator));
        }

        protected override FrameworkElement OnCreateTemplate(T templatedParent)
        {
            return this.creator.Invoke(templatedParent);
        }
    }
}
