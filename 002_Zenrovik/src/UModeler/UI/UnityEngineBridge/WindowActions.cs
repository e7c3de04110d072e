/*
 * The actions of a window's system buttons: close, maximize and restore. Each acts on the window
 * given as the parameter, or else on the application's active window, which a press on a window
 * makes active.
 */
using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.UModeler.UI.UnityEngineBridge
{
    public static class WindowActions
    {
        public static IAction CloseAction { get; } = new RelayAction(p => GetWindow(p).Close()) { Name = "Close" };

        public static IAction MaximizeAction { get; } = new RelayAction(p => GetWindow(p).WindowState = WindowState.Maximized) { Name = "Maximize" };

        public static IAction RestoreAction { get; } = new RelayAction(p => GetWindow(p).WindowState = WindowState.Normal) { Name = "Restore" };

        private static Window GetWindow(object parameter)
        {
            return parameter as Window ?? Application.Current?.ActiveWindow;
        }
    }
}
