/*
 * Shorthand extension methods that set an ISelectable's IsSelected to true or false.
 */
namespace Zenrovik.UModeler.UI
{
    public static class ISelectableExtensions
    {
        public static void SetSelected(this ISelectable selectable)
        {
            selectable.IsSelected = true;
        }

        public static void SetDeselected(this ISelectable selectable)
        {
            selectable.IsSelected = false;
        }
    }
}
