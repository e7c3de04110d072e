/*
 * A settable selection flag for UI items.
 */
namespace Zenrovik.UModeler.UI
{
    public interface ISelectable
    {
        bool IsSelected { get; set; }
    }
}
