/*
 * Shows a Popup as a topmost runtime window. The popup's size and alignment properties are bound
 * onto a new window. When the context is built, that window is measured, anchored to the popup's
 * target and placed on screen. The context removes itself from the application once the popup
 * closes or the window is deactivated.
 */
namespace Zenrovik.UModeler.UI.Runtimes
{
    using UI.Controls;
    using UI.Data;
    using UI.ViewModels;
    using UI.Views;

    internal sealed class RuntimePopupRenderContext : RuntimeWindowRenderContext
    {
        private readonly Popup popup;

        public RuntimePopupRenderContext(Popup popup) : base(RuntimePopupRenderContext.CreateWindow(popup))
        {
            // Measuring against unbounded space gives the popup's natural size. AnchorUtility then
            // lines up the popup's anchor with the target anchor on the target's actual rect, or
            // on the whole screen when there is no target. The resulting rect is passed through
            // PutIn with the screen rect.
            var screenRect = this.Application.ScreenRect;
            var anchor = popup.Anchor;
            var targetAnchor = popup.TargetAnchor;
            var targetRect = popup.Target != null ? RenderContext.GetActualRect(popup.Target) : screenRect;
            var availableSize = new Size(float.PositiveInfinity, float.PositiveInfinity);
            var desiredSize = this.Measure(availableSize);
            var rect = AnchorUtility.GetRect(targetRect, targetAnchor, anchor, desiredSize);

            this.RenderRect = new Rect(rect.Location, desiredSize).PutIn(screenRect);
            this.popup = popup;
            this.popup.Closed += this.Popup_Closed;
            this.Window.Deactivated += this.Window_Deactivated;
        }

        private static Window CreateWindow(Popup popup)
        {
            // A popup whose DataContext is a PopupViewModelBase gets a ViewSelector and uses that
            // view model as the window's DataContext. Any other popup has its Content placed
            // directly in the window.
            var popupViewModelBase = popup.DataContext as PopupViewModelBase;
            var window = new Window()
            {
                Topmost = true,
                Style = null,
                [FrameworkElement.HorizontalAlignmentProperty] = new Data.Binding("HorizontalAlignment") { Source = popup },
                [FrameworkElement.VerticalAlignmentProperty] = new Data.Binding("VerticalAlignment") { Source = popup },
                [FrameworkElement.WidthProperty] = new Data.Binding("Width") { Source = popup },
                [FrameworkElement.MinWidthProperty] = new Data.Binding("MinWidth") { Source = popup },
                [FrameworkElement.MaxWidthProperty] = new Data.Binding("MaxWidth") { Source = popup },
                [FrameworkElement.HeightProperty] = new Data.Binding("Height") { Source = popup },
                [FrameworkElement.MinHeightProperty] = new Data.Binding("MinHeight") { Source = popup },
                [FrameworkElement.MaxHeightProperty] = new Data.Binding("MaxHeight") { Source = popup },
            };

            if (popupViewModelBase != null)
            {
                window.SetCoreValue(ViewSelector.ViewSelectorProperty, new ViewSelector());
                window.SetCoreValue(FrameworkElement.DataContextProperty, popupViewModelBase);
            }
            else
            {
                window.Content = popup.Content;
            }

            return window;
        }

        private void Popup_Closed(object sender, UIElementEventArgs args)
        {
            // Either event ends the popup. Each handler detaches both handlers before removing the
            // context, so the other event cannot remove it a second time.
            this.popup.Closed -= this.Popup_Closed;
            this.Window.Deactivated -= this.Window_Deactivated;

            this.Application.Remove(this);
        }

        private void Window_Deactivated(object sender, UIElementEventArgs args)
        {
            this.popup.Closed -= this.Popup_Closed;
            this.Window.Deactivated -= this.Window_Deactivated;

            this.Application.Remove(this);
        }
    }
}
