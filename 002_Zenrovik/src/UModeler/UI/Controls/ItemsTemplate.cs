/*
 * A base for templates that build the content of an ItemsControl, with per-parent caches of built
 * content and of named descendants. Create returns content that Destroy stored for that parent, or
 * else calls OnCreate. Either way it removes the content entry and clears that parent's name map.
 * Find builds a name-to-element map for a parent on first use by walking the visual tree, stopping
 * below views, nested items controls and items presenters. The map is kept until the next Create
 * for that parent.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using System;
    using System.Collections.Generic;
    using Zenrovik.UModeler.UI.Data;
    using Zenrovik.UModeler.UI.Views;

    public abstract class ItemsTemplate
    {
        private class ChildCollection : Dictionary<string, FrameworkElement>
        {
        }

        private readonly Dictionary<ItemsControl, ChildCollection> childsByParent = new Dictionary<ItemsControl, ChildCollection>();
        private readonly Dictionary<ItemsControl, FrameworkElement> contentByParent = new Dictionary<ItemsControl, FrameworkElement>();

        /// <summary>
        /// Starts as ItemsControl and is replaced by the checked type in the constructor.
        /// </summary>
        public Type ElementType { get; } = typeof(ItemsControl);

        protected abstract FrameworkElement OnCreate(ItemsControl templatedParent, ItemsPresenter itemsPresenter);

        protected ItemsTemplate(Type elementType)
        {
            if (elementType == null)
            {
                throw new ArgumentNullException(nameof(elementType));
            }

            // Accepts ItemsControl itself or any class derived from it; any other type throws
            // ArgumentException.
            if (!typeof(ItemsControl).IsAssignableFrom(elementType))
            {
                throw new ArgumentException(string.Format("'{0}' must be a derived class of '{1}'.", elementType, nameof(ItemsControl)), nameof(elementType));
            }

            this.ElementType = elementType;
        }

        public FrameworkElement Find(ItemsControl itemsControl, string name)
        {
            // The map is built once and is not refreshed when children change; only Create clears
            // it.
            if (!this.childsByParent.ContainsKey(itemsControl))
            {
                this.childsByParent.Add(itemsControl, CollectRecursive(itemsControl));
            }

            ChildCollection childs = this.childsByParent[itemsControl];
            if (childs.ContainsKey(name))
            {
                return childs[name];
            }

            return null;
        }

        protected virtual void OnDestroy(ItemsControl templatedParent, FrameworkElement frameworkElement)
        {
        }

        internal FrameworkElement Create(ItemsControl templatedParent, ItemsPresenter itemsPresenter)
        {
            if (templatedParent == null)
            {
                throw new ArgumentNullException(nameof(templatedParent));
            }

            try
            {
                // Content that Destroy stored is reused instead of rebuilt. The entry is then
                // removed, so each stored element is handed out once.
                if (!this.contentByParent.ContainsKey(templatedParent))
                {
                    this.contentByParent.Add(templatedParent, this.OnCreate(templatedParent, itemsPresenter));
                }

                FrameworkElement frameworkElement = this.contentByParent[templatedParent];
                this.contentByParent.Remove(templatedParent);

                return frameworkElement;
            }
            finally
            {
                // The finally block clears the name map even if OnCreate throws, so the next Find
                // walks the tree again.
                this.childsByParent.Remove(templatedParent);
            }
        }

        internal void Destroy(ItemsControl templatedParent, FrameworkElement frameworkElement)
        {
            this.OnDestroy(templatedParent, frameworkElement);
            // Dictionary.Add throws if this parent already has stored content, for example when
            // Destroy runs twice with no Create between.
            this.contentByParent.Add(templatedParent, frameworkElement);
        }

        private static ChildCollection CollectRecursive(ItemsControl itemsControl)
        {
            ChildCollection childs = new ChildCollection();

            foreach (FrameworkElement frameworkElement in itemsControl.VisualChilds)
            {
                CollectRecursive(childs, frameworkElement);
            }

            return childs;
        }

        private static void CollectRecursive(ChildCollection childs, FrameworkElement frameworkElement)
        {
            // Only named elements are added, and a repeated name throws ArgumentException from
            // Dictionary.Add.
            if (frameworkElement.Name != string.Empty)
            {
                childs.Add(frameworkElement.Name, frameworkElement);
            }

            // A named view, items control or presenter is still added, but its descendants are
            // not, so their names stay out of this parent's map.
            if (!(frameworkElement is ViewBase) &&
                !(frameworkElement is ItemsControl) &&
                !(frameworkElement is ItemsPresenter))
            {
                foreach (FrameworkElement child in frameworkElement.VisualChilds)
                {
                    CollectRecursive(childs, child);
                }
            }
        }

    }
}
