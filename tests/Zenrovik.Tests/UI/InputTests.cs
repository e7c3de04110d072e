/*
 * Keys, text and clicks through the `ui` lines: a slider set by a click, editing a text box, the
 * window's keyboard container moving focus on Tab and pressing its default and cancel buttons on
 * Return and Escape; and the application services that the application finds by reflection when
 * it starts.
 */
using UnityEngine.StandIn;
using Xunit;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Input;
using Zenrovik.UModeler.UI.Runtimes;

namespace Zenrovik.Tests.UI
{
    public class InputTests : UITestBase
    {
        private void ClickOn(FrameworkElement element)
        {
            var rect = RenderContext.GetActualRect(element);
            // The click lands 3 pixels inside the element's top-left corner.
            Ui($"ui click {rect.X + 3} {rect.Y + 3}");
        }

        [Fact]
        public void TextBoxEditsAtTheCaret()
        {
            var window = Open(new Window());
            var name = new TextBox();
            window.Content = new StackPanel { Items = { name } };
            Ui("ui wait 0.1");

            ClickOn(name);
            // Trace: "hllo"; Home and RightArrow put the caret after h; "e" gives "hello"; End,
            // "!!" and Backspace give "hello!". Return adds no newline while the box is
            // single-line.
            Ui("ui type hllo", "ui key Home", "ui key RightArrow", "ui type e",
               "ui key End", "ui type !!", "ui key Backspace", "ui key Return");
            Assert.Equal("hello!", name.Text);

            // A multiline box takes the newline that Return types.
            name.Multiline = true;
            // The newline is fed as a raw KeyDown event. A multiline box now inserts it.
            GUIDrawRecorder.OnGUI(new UnityEngine.Event { type = UnityEngine.EventType.KeyDown, character = '\n' });
            Ui("ui type ok");
            Assert.Equal("hello!\nok", name.Text);
        }

        [Fact]
        public void KeysReachTheRootBeforeAnyFocusAndTheWheelItsPreviewHandlers()
        {
            int keys = 0, wheels = 0, moves = 0;
            var window = Open(new Window());
            window.KeyDown += (sender, e) => keys++;
            window.PreviewMouseWheel += (sender, e) => wheels++;
            window.PreviewMouseMove += (sender, e) => moves++;

            Ui("ui key A");
            var rect = RenderContext.GetActualRect(window);
            // The raw event takes the element's rect scaled by the application's Scale, unlike the
            // coordinates of the ui lines.
            GUIDrawRecorder.OnGUI(new UnityEngine.Event { type = UnityEngine.EventType.ScrollWheel, mousePosition = new UnityEngine.Vector2(rect.X + 3, rect.Y + 3) * RuntimeApplication.Current.Scale, delta = UnityEngine.Vector2.up });
            // The key reaches the window's KeyDown with nothing focused. The wheel reaches the
            // preview handler, and no mouse move is counted.
            Assert.Equal((1, 1, 0), (keys, wheels, moves));
        }

        [Fact]
        public void KeyboardContainerMovesFocusAndPressesDefaultAndCancel()
        {
            int ok = 0, cancel = 0;
            var first = new CheckBox { Content = "first" };
            var second = new CheckBox { Content = "second" };
            Open(new Window
            {
                Content = new StackPanel
                {
                    Items =
                    {
                        first,
                        second,
                        new Button { Content = "OK", IsDefault = true, Action = new RelayAction(p => ok++) },
                        new Button { Content = "Cancel", IsCancel = true, Action = new RelayAction(p => cancel++) },
                    },
                },
            });

            ClickOn(first);
            // Clicking gives the first box focus, and Tab moves it to the second box.
            Ui("ui key Tab");
            Assert.True(second.IsKeyboardFocused);
            // Return presses the IsDefault button and Escape presses the IsCancel button,
            // whichever box holds focus.
            Ui("ui key Return", "ui key Escape");
            Assert.Equal((1, 1), (ok, cancel));
        }

        [Fact]
        public void SliderTakesTheValueWhereItIsClicked()
        {
            var slider = new Slider { Range = new RangeFloat(0, 10), Value = 5 };
            Open(new Window { Content = new StackPanel { Items = { slider } } });

            var rect = RenderContext.GetActualRect(slider);
            // The click is at three quarters of the slider's width, so a range of 0 to 10 gives
            // 7.5, checked to one decimal place.
            Ui($"ui click {rect.X + rect.Width * 0.75f} {rect.Y + rect.Height / 2}");
            Assert.Equal(7.5f, slider.Value, 1);
        }

        public interface IClock
        {
        }

        /// <summary>
        /// The attribute registers this class as the IClock service of RuntimeApplication. Create
        /// hands back the instance itself.
        /// </summary>
        [ApplicationService(typeof(IClock), Scope = typeof(RuntimeApplication))]
        public sealed class ClockService : IApplicationService, IClock
        {
            public object Create(Application application) => this;
        }

        [Fact]
        public void ApplicationFindsItsServicesByReflection()
        {
            Open(new Window());
            var application = RuntimeApplication.Current;

            Assert.IsAssignableFrom<ITextureProvider>(application.GetService(typeof(ITextureProvider)));
            Assert.IsType<ClockService>(application.GetService(typeof(IClock)));
            // No service is registered for IObjectHierarchyService here, so the lookup gives null.
            Assert.Null(application.GetService(typeof(IObjectHierarchyService)));
        }
    }
}
