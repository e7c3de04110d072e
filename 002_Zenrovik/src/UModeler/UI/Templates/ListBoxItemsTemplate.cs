/*
 * Makes the list box show its items presenter directly, with no wrapping element around it.
 */
namespace Zenrovik.UModeler.UI.Templates
{
    using Zenrovik.UModeler.UI.Controls;

    public sealed class ListBoxItemsTemplate : ItemsTemplate<ListBox>
    {
        public static ListBoxItemsTemplate Default { get; } = new ListBoxItemsTemplate();

        protected sealed override FrameworkElement OnCreateTemplate(ListBox templatedParent, ItemsPresenter itemsPresenter)
        {
            // Returns the presenter that was passed in rather than a new element.
            return itemsPresenter;
        }
    }
}
