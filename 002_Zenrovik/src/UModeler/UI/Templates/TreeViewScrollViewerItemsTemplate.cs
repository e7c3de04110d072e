/*
 * Defines items templates for list and tree views. The ListBox and TreeView scroll-viewer
 * templates wrap the caller's items presenter in a ScrollViewer named Template_ScrollViewer whose
 * padding tracks the control's Padding. TreeViewItemsTemplate returns the presenter itself, with
 * no scrolling and no wrapper.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    public sealed class ListBoxScrollViewerItemsTemplate : ItemsTemplate<ListBox>
    {
        public static ListBoxScrollViewerItemsTemplate Default { get; } = new ListBoxScrollViewerItemsTemplate();

        public ListBoxScrollViewerItemsTemplate()
        {
        }

        protected override FrameworkElement OnCreateTemplate(ListBox templatedParent, ItemsPresenter itemsPresenter)
        {
            // The presenter becomes the viewer's content, so all items scroll together inside it.
            var scrollViewer = new ScrollViewer()
            {
                [ScrollViewer.PaddingProperty] = new Binding("Padding") { Source = templatedParent },
                Name = "Template_ScrollViewer",
                Padding = templatedParent.Padding,
                Content = itemsPresenter
            };

            return scrollViewer;
        }
    }

    public sealed class TreeViewScrollViewerItemsTemplate : ItemsTemplate<TreeView>
    {
        public static TreeViewScrollViewerItemsTemplate Default { get; } = new TreeViewScrollViewerItemsTemplate();

        public TreeViewScrollViewerItemsTemplate()
        {
        }

        protected override FrameworkElement OnCreateTemplate(TreeView templatedParent, ItemsPresenter itemsPresenter)
        {
            // Built the same way as the list box template; only the control type it serves
            // differs.
            var scrollViewer = new ScrollViewer()
            {
                [ScrollViewer.PaddingProperty] = new Binding("Padding") { Source = templatedParent },
                Name = "Template_ScrollViewer",
                Padding = templatedParent.Padding,
                Content = itemsPresenter
            };

            return scrollViewer;
        }
    }

    public sealed class TreeViewItemsTemplate : ItemsTemplate<TreeView>
    {
        public static TreeViewItemsTemplate Default { get; } = new TreeViewItemsTemplate();

        protected override FrameworkElement OnCreateTemplate(TreeView templatedParent, ItemsPresenter itemsPresenter)
        {
            // Returning the presenter itself makes it the whole template, so tree views that use
            // this template get no scroll viewer.
            return itemsPresenter;
        }
    }
}
