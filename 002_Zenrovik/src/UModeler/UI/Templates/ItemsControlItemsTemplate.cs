/*
 * Provides the plainest items template: each call wraps the given items presenter in a new
 * ContentControl, adding no scrolling or extra layout, for controls of type ItemsControl.
 */
using Zenrovik.UModeler.UI.Controls;

namespace Zenrovik.UModeler.UI.Templates
{
    public sealed class ItemsControlItemsTemplate : ItemsTemplate
    {
        public static ItemsControlItemsTemplate Default { get; } = new ItemsControlItemsTemplate();

        public ItemsControlItemsTemplate()
            : base(typeof(ItemsControl))
        {
        }

        protected override FrameworkElement OnCreate(ItemsControl templatedParent, ItemsPresenter itemsPresenter)
        {
            return new ContentControl()
            {
                Content = itemsPresenter
            };
        }
    }
}
