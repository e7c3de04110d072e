/*
 * The typed form of ItemsTemplate: it passes typeof(T) to the base check and forwards OnCreate to
 * OnCreateTemplate, with the parent cast to T using as.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    public abstract class ItemsTemplate<T> : ItemsTemplate
        where T : ItemsControl
    {
        protected abstract FrameworkElement OnCreateTemplate(T templatedParent, ItemsPresenter itemsPresenter);

        public ItemsTemplate()
            : base(typeof(T))
        {
        }

        protected sealed override FrameworkElement OnCreate(ItemsControl templatedParent, ItemsPresenter itemsPresenter)
        {
            return this.OnCreateTemplate(templatedParent as T, itemsPresenter);
        }
    }

}
