/*
 * The base of view models shown in a popup: a Popup whose DataContext is one gets a ViewSelector,
 * which shows the view that belongs to the view model (see ViewModelBase.GetViewType).
 */
namespace Zenrovik.UModeler.UI.ViewModels
{
    public abstract class PopupViewModelBase : ViewModelBase
    {
    }
}
