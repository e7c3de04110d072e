/*
 * The element tree: registered, inherited and attached properties with their change callbacks,
 * mouse events bubbling through the visual parents to instance and class handlers, and the
 * rects that the layout panels arrange in a shown window, and the order in which a panel draws
 * its items by their ZIndex.
 */
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.Tests.UI
{
    public class ElementTests : UITestBase
    {
        /// <summary>
        /// The property callbacks are static, so they log into this shared list. The test clears it
        /// first.
        /// </summary>
        private static readonly List<string> Changes = new List<string>();

        private sealed class Gauge : FrameworkElement
        {
            /// <summary>
            /// The change callback logs the old and new value, so a set from the default 0 logs
            /// "Level 0-&gt;3".
            /// </summary>
            public static readonly UIElementProperty LevelProperty = UIElementProperty.Register<Gauge, int>(
                "Level", (element, oldValue, newValue) => Changes.Add($"Level {oldValue}->{newValue}"));

            /// <summary>
            /// An attached property: the callback logs the name of the element it is set on.
            /// </summary>
            public static readonly UIElementProperty NoteProperty = UIElementProperty.RegisterAttached<Gauge, string, FrameworkElement>(
                "GetNote", (element, oldValue, newValue) => Changes.Add($"{element.Name} Note {newValue}"));
        }

        [Fact]
        public void PropertiesAreSetReadInheritedAndAttachedWithCallbacks()
        {
            Changes.Clear();
            var gauge = new Gauge { Name = "gauge" };
            var panel = new StackPanel { Name = "panel", Items = { gauge } };

            gauge.SetValue(Gauge.LevelProperty, 3);
            panel.SetValue(Gauge.NoteProperty, "attached");
            panel.DataContext = "model";
            panel.IsEnabled = false;
            gauge.ResetValue(Gauge.LevelProperty);

            // Only the two registered properties log. DataContext and IsEnabled changes add
            // nothing, and ResetValue back to the default 0 fires the callback again.
            Assert.Equal(new[] { "Level 0->3", "panel Note attached", "Level 3->0" }, Changes);
            Assert.Equal("attached", panel.GetValue(Gauge.NoteProperty));
            // The attached note stays on the panel and is not inherited by the gauge, unlike
            // DataContext and IsEnabled below.
            Assert.Null(gauge.GetValue(Gauge.NoteProperty));
            Assert.Equal("model", gauge.DataContext);
            Assert.False(gauge.IsEnabled);
        }

        [Fact]
        public void MouseDownBubblesToParentsAndClassHandlers()
        {
            var calls = new List<string>();
            var inner = new Border { Name = "inner", Width = 50, Height = 20, IsHitTestVisible = true };
            var outer = new Border { Name = "outer", Content = inner, IsHitTestVisible = true };
            outer.MouseDown += (sender, e) => calls.Add("outer");
            // The class handler runs for MouseDown on every element. It is removed in finally so
            // that other tests don't see it.
            UIElementEventHandler classHandler = (sender, e) => calls.Add("class " + ((FrameworkElement)sender).Name);
            UIElementEvent.SubscribeEvent(FrameworkElement.MouseDownEvent, classHandler);
            try
            {
                Open(new Window { Name = "window", Content = outer });
                var rect = RenderContext.GetActualRect(inner);
                Ui($"ui click {rect.X + 5} {rect.Y + 5}");
            }
            finally
            {
                UIElementEvent.UnsubscribeEvent(FrameworkElement.MouseDownEvent, classHandler);
            }

            // Inner has no instance handler, so only its class handler runs. Outer runs its
            // instance handler before its class handler, then the event reaches the window.
            Assert.Equal(new[] { "class inner", "outer", "class outer", "class window" }, calls);
        }

        [Fact]
        public void PanelsArrangeTheirItems()
        {
            FrameworkElement Box() => new Border { Width = 40, Height = 20 };
            var gridCell = Box();
            Grid.SetRow(gridCell, 1);
            Grid.SetColumn(gridCell, 1);
            // The cell at row 1, column 1 starts at (30, 20) and is 70 by 40. The 40 by 20 box is
            // centred there: x = 30 + (70 - 40) / 2 = 45, y = 20 + (40 - 20) / 2 = 30.
            var grid = new Grid { Width = 100, Height = 60, Rows = { 20, GridLengthType.Star }, Columns = { 30, GridLengthType.Star }, Items = { gridCell } };
            var stacked = Box();
            var stack = new StackPanel { Orientation = Orientation.Horizontal, Items = { Box(), stacked } };
            var wrapped = Box();
            // Two 40-wide boxes fit in the width of 100, so the third wraps to the next row at y =
            // 20.
            var wrap = new WrapPanel { Width = 100, Items = { Box(), Box(), wrapped } };
            // Three items in two columns make two rows of 20 in the height of 40, each cell 50
            // wide. The third item takes row 1, column 0.
            var uniform = new UniformGrid { Columns = 2, Width = 100, Height = 40, Items = { new Border(), new Border(), new Border() } };
            var inner = Box();
            // The inner box is inset by the border's 2 plus the padding's 3, so it sits at (5, 5).
            var border = new Border { HorizontalAlignment = HorizontalAlignment.Left, BorderThickness = new Thickness(2), Padding = new Thickness(3), Content = inner };
            var scrolled = new Border { Width = 300, Height = 300 };
            // Content 300 high in a viewport 50 high lets the viewer scroll vertically.
            var scroll = new ScrollViewer { Width = 100, Height = 50, Content = scrolled };
            Open(new Window { Content = new StackPanel { Items = { grid, stack, wrap, uniform, border, scroll } } });

            Assert.Equal(new Rect(45, 30, 40, 20), Relative(gridCell, grid));
            Assert.Equal(new Rect(40, 0, 40, 20), Relative(stacked, stack));
            Assert.Equal(new Rect(0, 20, 40, 20), Relative(wrapped, wrap));
            Assert.Equal(new Rect(0, 20, 50, 20), Relative(uniform.Items[2], uniform));
            Assert.Equal(new Rect(5, 5, 40, 20), Relative(inner, border));
            Assert.True(scroll.CanVerticalScroll);
            Assert.Equal(300, scroll.ContentSize.Height);
        }

        [Fact]
        public void PanelMarksALoneItemFirstAndLast()
        {
            var lone = new Border { Width = 40, Height = 20 };
            Open(new Window { Content = new StackPanel { Items = { lone } } });

            Assert.True(Panel.GetIsFirst(lone));
            Assert.True(Panel.GetIsLast(lone));
        }

        [Fact]
        public void PanelDrawsAnItemMovedByItsZIndexBeforeTheHigherOnes()
        {
            var items = new[] { "a", "b", "c", "d" }.Select((text, i) => new Label { Text = text, [Panel.ZIndexProperty] = i }).ToArray();
            var panel = new StackPanel();
            foreach (var item in items)
            {
                panel.Items.Add(item);
            }
            Open(new Window { Content = panel });

            // B now ties c at ZIndex 2. The expected order draws c before b, and both before d at
            // 3.
            Panel.SetZIndex(items[1], 2);
            Ui("ui wait 0.1");

            Assert.Equal(new[] { "a", "c", "b", "d" }, Drawn());
        }

        private static Rect Relative(FrameworkElement element, FrameworkElement parent)
        {
            var rect = RenderContext.GetActualRect(element);
            var origin = RenderContext.GetActualRect(parent);
            // The rect is given relative to the parent's top-left corner.
            return new Rect(rect.X - origin.X, rect.Y - origin.Y, rect.Width, rect.Height);
        }
    }
}
