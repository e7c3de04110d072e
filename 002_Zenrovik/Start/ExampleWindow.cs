/*
 * The UI framework's example window, built from its own controls and templates: a text box for a
 * name, a check box, a slider and a button whose action greets the name in the label below it.
 * It is a plain Window, so that the runtime's window style (title bar, border) applies to it.
 */
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;

namespace Zenrovik.Start
{
    internal static class ExampleWindow
    {
        public static Window Create()
        {
            var name = new TextBox { Name = "Name", Width = 160 };
            var greeting = new Label { Name = "Greeting", Text = "Type a name and press Greet." };
            var clicks = 0;

            return new Window
            {
                Title = "Example",
                Content = new StackPanel
                {
                    Margin = new Thickness(8),
                    Items =
                    {
                        new Label { Text = "Name" },
                        name,
                        new CheckBox { Name = "Polite", Content = "Polite", IsChecked = true },
                        new Slider { Name = "Volume", Range = new RangeFloat(0, 10), Value = 5 },
                        new Button
                        {
                            Name = "Greet",
                            Content = "Greet",
                            Action = new RelayAction(p => greeting.Text = $"Hello, {name.Text}! ({++clicks})"),
                        },
                        greeting,
                    },
                },
            };
        }
    }
}
