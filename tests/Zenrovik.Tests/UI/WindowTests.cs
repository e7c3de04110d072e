/*
 * What the runtime application shows: windows and a modal dialog opened and closed (the last by
 * its title bar's close button), a window moved by its title and resized by its grip, a popup and
 * a context menu over the window (a menu item's action run by a click), and a modeless view found
 * from its view model by a ViewSelector (shown again, it keeps its one window).
 */
using System.Linq;
using UnityEngine.StandIn;
using Xunit;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using Zenrovik.UModeler.UI.Runtimes;
using Zenrovik.UModeler.UI.ViewModels;
using Zenrovik.UModeler.UI.Views;

namespace Zenrovik.Tests.UI
{
    /// <summary>
    /// Each test starts from Engine.Reset in the base constructor, and its Dispose closes the user
    /// interface that Open created, so no window state carries over between tests.
    /// </summary>
    public class WindowTests : UITestBase
    {
        [Fact]
        public void WindowsAndModalDialogsOpenAndClose()
        {
            // Open makes main the window the start shows and runs "ui open";
            // RuntimeApplication.Current then owns every later window in the test.
            var main = Open(new Window { Content = new Label { Text = "main" } });
            var dialog = new Window { Content = new Label { Text = "dialog" } };
            var closed = 0;
            dialog.Closed += (sender, e) => closed++;

            // A shown dialog is drawn only after a "ui wait" gives it a frame and a repaint; it is
            // drawn after main and is the last entry in Windows.
            dialog.ShowDialog(RuntimeApplication.Current);
            Ui("ui wait 0.1");
            Assert.Equal(new[] { "main", "dialog" }, Drawn());
            Assert.Same(dialog, RuntimeApplication.Current.Windows.Last());

            dialog.Close();
            Ui("ui wait 0.1");
            Assert.Equal(new[] { "main" }, Drawn());
            Assert.Equal(1, closed);
            // Closing a window a second time throws, after Closed has been raised exactly once.
            Assert.Throws<System.InvalidOperationException>(() => dialog.Close());
            Assert.Contains(main, RuntimeApplication.Current.Windows);
            // With the dialog gone, this click at (12, 13) is expected to close main, leaving
            // Windows empty.
            Ui("ui click 12 13");
            Assert.Empty(RuntimeApplication.Current.Windows);
        }

        [Fact]
        public void WindowMovesByItsTitleAndResizesByItsGrip()
        {
            Open(new Window { Title = "main" });

            // Pressing, dragging by (50, 30) and releasing on the title moves the frame to (100,
            // 60). Records[0] is the window frame, the first thing the last repaint drew, and its
            // 800 by 600 size stays unchanged.
            Ui("ui press 100 10", "ui drag 150 40", "ui release 150 40");
            Assert.Equal(new UnityEngine.Rect(100, 60, 800, 600), GUIDrawRecorder.Records[0].Rect);
            // Here a drag of (50, 30) from a second point grows the size by (100, 60), to 900 by
            // 660, while the position stays at (100, 60).
            Ui("ui press 448 328", "ui drag 498 358", "ui release 498 358");
            Assert.Equal(new UnityEngine.Rect(100, 60, 900, 660), GUIDrawRecorder.Records[0].Rect);
        }

        [Fact]
        public void PopupAndContextMenuShowOverTheWindow()
        {
            var copied = 0;
            var target = new Label { Text = "target" };
            var popup = new Popup { Target = target, Content = new Label { Text = "tip" } };
            // ContainerStyle renders each item as a MenuItem whose header binds to the item's Name
            // and whose action binds to its Action. So the one anonymous item shows "Copy" and
            // increments copied when it runs.
            var menu = new ContextMenu
            {
                Target = target,
                ContainerStyle = new Style(RenderStyles.MenuItem, typeof(MenuItem)) { [MenuItem.HeaderProperty] = new Binding("Name"), [MenuItem.ActionProperty] = new Binding("Action") },
                Items = { new { Name = "Copy", Action = new RelayAction(p => copied++) } },
            };
            Open(new Window { Content = new StackPanel { Items = { target } } });

            Ui("ui click 10 30");
            menu.IsOpen = true;
            Ui("ui wait 0.1");
            Assert.Equal(new[] { "target", "Copy" }, Drawn());
            // A click in the middle of the menu's laid-out rect hits its only item, which runs the
            // action once and closes the menu.
            var rect = RenderContext.GetActualRect(menu);
            Ui($"ui click {rect.X + rect.Width / 2} {rect.Y + rect.Height / 2}");
            Assert.Equal(1, copied);
            Assert.False(menu.IsOpen);

            // The popup draws its content after its target, and once IsOpen is false it is gone
            // from the next repaint.
            popup.IsOpen = true;
            Ui("ui wait 0.1");
            Assert.Equal(new[] { "target", "tip" }, Drawn());
            popup.IsOpen = false;
            Ui("ui wait 0.1");
            Assert.Equal(new[] { "target" }, Drawn());
        }

        public sealed class NotesViewModel : ModelessViewModelBase
        {
            public string DisplayText => "notes";
        }

        public sealed class NotesView : ModelessViewBase
        {
            public NotesView()
            {
                // The binding reads DisplayText from the view model, so the view draws "notes".
                Content = new Label { [Label.TextProperty] = new Binding("DisplayText") };
            }
        }

        [Fact]
        public void ModelessViewIsFoundFromItsViewModel()
        {
            Open(new Window { Content = new Label { Text = "main" } });
            var notes = new NotesViewModel();

            // Show opens a new last window whose content is a NotesView and marks the view model
            // visible.
            notes.Show(RuntimeApplication.Current);
            Ui("ui wait 0.1");
            var window = RuntimeApplication.Current.Windows.Last();
            Assert.IsType<NotesView>(window.Content);
            Assert.True(notes.IsVisible);
            Assert.Contains("notes", Drawn());

            // A second Show keeps the existing window instead of adding another.
            notes.Show(RuntimeApplication.Current);
            Assert.Same(window, RuntimeApplication.Current.Windows.Last());

            // Close removes the view's window and clears IsVisible, so only main is drawn
            // afterwards.
            notes.Close();
            Ui("ui wait 0.1");
            Assert.False(notes.IsVisible);
            Assert.Equal(new[] { "main" }, Drawn());
        }
    }
}
