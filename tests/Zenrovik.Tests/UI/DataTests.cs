/*
 * Data flowing into the element tree: bindings to a view model given as DataContext (one way,
 * and two way through a converter), a button's action bound to a view-model method with its
 * can-run flag, styles with property, data and multi triggers, a content template, the dark and
 * light themes, and a colour animation run by the frames.
 */
using UnityEngine;
using Xunit;
using Zenrovik.UModeler.UI;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Converters;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Media;
using Zenrovik.UModeler.UI.ViewModels;
using Color = Zenrovik.UModeler.UI.Data.Color;

namespace Zenrovik.Tests.UI
{
    public class DataTests : UITestBase
    {
        /// <summary>
        /// Each setter goes through SetField with its property name; the bindings and triggers
        /// below follow these properties. Saves counts the calls to Save.
        /// </summary>
        private sealed class Person : ViewModelBase
        {
            private string name = "Ann";
            private bool hidden;
            private bool canSave = true;

            public int Saves { get; private set; }

            public string Name { get => name; set => SetField(ref name, value, nameof(Name)); }

            public bool Hidden { get => hidden; set => SetField(ref hidden, value, nameof(Hidden)); }

            public bool CanSave { get => canSave; set => SetField(ref canSave, value, nameof(CanSave)); }

            public void Save()
            {
                Saves++;
            }
        }

        [Fact]
        public void BindingsFollowTheDataContextBothWays()
        {
            var person = new Person();
            var label = new Label { [Label.TextProperty] = new Binding("Name") };
            // The two-way binding runs through InverseBooleanConverter, so the box is checked
            // while Hidden is false. A click writes the inverse back.
            var shown = new CheckBox { Content = "shown", [ToggleButton.IsCheckedProperty] = new Binding("Hidden", BindingMode.ReadWrite) { ValueConverter = new InverseBooleanConverter() } };
            Open(new Window { DataContext = person, Content = new StackPanel { Items = { label, shown } } });

            // The label follows Name. The box starts checked because Hidden starts false.
            person.Name = "Bob";
            Assert.Equal("Bob", label.Text);
            Assert.True(shown.IsChecked);
            var box = RenderContext.GetActualRect(shown);
            // The click unchecks the box, which writes Hidden = true through the converter.
            Ui($"ui click {box.X + 5} {box.Y + 5}");
            Assert.True(person.Hidden);
            person.Hidden = false;
            Assert.True(shown.IsChecked);
        }

        [Fact]
        public void ButtonActionIsBoundToAViewModelMethod()
        {
            var person = new Person();
            // The action calls Save. CanMethodPath ties whether it can run to the CanSave
            // property.
            var save = new Button { Content = "Save", [ButtonBase.ActionProperty] = new ActionBinding("Save") { CanMethodPath = "CanSave" } };
            Open(new Window { DataContext = person, Content = new StackPanel { Items = { save } } });
            var rect = RenderContext.GetActualRect(save);
            var click = $"ui click {rect.X + 5} {rect.Y + 5}";

            Ui(click);
            person.CanSave = false;
            // With CanSave false the button is disabled, so the second click does not call Save
            // and Saves stays at 1.
            Ui(click);
            Assert.Equal(1, person.Saves);
            Assert.False(save.IsEnabled);
        }

        [Fact]
        public void StyleTriggersSetPropertiesWhileTheirConditionsHold()
        {
            var person = new Person();
            // The base setter gives "plain". Each trigger replaces the Tag only while its
            // condition holds.
            var style = new Style(typeof(Label))
            {
                [FrameworkElement.TagProperty] = "plain",
                Triggers =
                {
                    new PropertyTrigger(FrameworkElement.IsEnabledProperty, false) { Setters = { { FrameworkElement.TagProperty, "disabled" } } },
                    new DataTrigger("Name", "Bob") { Setters = { { FrameworkElement.TagProperty, "bob" } } },
                    new MultiTrigger
                    {
                        Conditions = { new DataCondition("Hidden", true), new PropertyCondition(FrameworkElement.IsEnabledProperty, true) },
                        Setters = { { FrameworkElement.TagProperty, "hidden" } },
                    },
                },
            };
            var label = new Label { Style = style, DataContext = person };
            Open(new Window { Content = label });

            Assert.Equal("plain", label.Tag);
            person.Name = "Bob";
            Assert.Equal("bob", label.Tag);
            person.Name = "Ann";
            // With Name back to Ann and the label enabled, only the multi trigger holds, since
            // Hidden is true.
            person.Hidden = true;
            Assert.Equal("hidden", label.Tag);
            // Once disabled, the multi trigger's IsEnabled condition fails, and the property
            // trigger gives "disabled" although Hidden is still true.
            label.IsEnabled = false;
            Assert.Equal("disabled", label.Tag);
        }

        [Fact]
        public void PropertyTriggerWatchesAnAncestor()
        {
            var style = new Style(typeof(Label))
            {
                [FrameworkElement.TagProperty] = "plain",
                Triggers =
                {
                    new PropertyTrigger(FrameworkElement.IsEnabledProperty, false)
                    {
                        // The trigger watches IsEnabled on a StackPanel ancestor instead of on the
                        // label. Disabling the panel sets the label's Tag.
                        Target = typeof(StackPanel),
                        TargetType = PropertyTarget.Ancestor,
                        Setters = { { FrameworkElement.TagProperty, "off" } },
                    },
                },
            };
            var label = new Label { Style = style };
            var panel = new StackPanel { Items = { label } };
            Open(new Window { Content = panel });

            Assert.Equal("plain", label.Tag);
            panel.IsEnabled = false;
            Assert.Equal("off", label.Tag);
        }

        private sealed class CaptionTemplate : ContentTemplate<Button>
        {
            protected override FrameworkElement OnCreateTemplate(Button templatedParent)
            {
                // The caption's text is bound to the templated button's Content and turned into a
                // string. Changing Content therefore changes the caption.
                return new Border
                {
                    Content = new Label
                    {
                        Name = "Caption",
                        [Label.TextProperty] = new Binding("Content") { SourceType = SourceType.TemplatedParent, ValueConverter = ObjectToStringConverter.Default },
                    },
                };
            }
        }

        [Fact]
        public void ContentTemplateBuildsTheControlsElements()
        {
            var button = new Button { Content = "OK", ContentTemplate = new CaptionTemplate() };
            Open(new Window { Content = button });

            button.Content = "Yes";
            // A short wait lets a frame pass before the caption and the drawing are checked.
            Ui("ui wait 0.1");
            var caption = (Label)button.ContentTemplate.Find(button, "Caption");
            Assert.Equal("Yes", caption.Text);
            Assert.Same(button, caption.TemplatedParent);
            Assert.Contains("Yes", Drawn());
        }

        [Fact]
        public void ThemeSwitchRepaintsWithTheLightColours()
        {
            UnityEngine.Color Background()
            {
                // The centre pixel of the first recorded draw's background texture is taken as the
                // window colour.
                var texture = UnityEngine.StandIn.GUIDrawRecorder.Records[0].Background;
                return texture.GetPixel(texture.width / 2, texture.height / 2);
            }
            Open(new Window());
            var dark = Background();
            try
            {
                RenderTheme.Theme = RenderTheme.Light;
                Ui("ui wait 0.1");
                Assert.Equal((UnityEngine.Color)RenderColors.Window.Background.Light, Background());
            }
            finally
            {
                RenderTheme.Theme = RenderTheme.Dark;
            }
            Assert.Equal((UnityEngine.Color)RenderColors.Window.Background.Dark, dark);
        }

        private sealed class Swatch : FrameworkElement
        {
            public static readonly UIElementProperty ColorProperty = UIElementProperty.Register<Swatch, Color>("Color");
        }

        [Fact]
        public void ColourAnimationAdvancesWithTheFrames()
        {
            var swatch = new Swatch();
            // Over one second: A stays 1, R rises from 0 to 1, G stays 0, B falls from 1 to 0. The
            // colour moves from blue to red.
            var animation = new ColorAnimation
            {
                A = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 1)),
                R = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)),
                G = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 0)),
                B = new AnimationCurve(new Keyframe(0, 1), new Keyframe(1, 0)),
            };
            var completed = 0;
            animation.Completed += (sender, e) => completed++;
            Open(new Window { Content = swatch });

            animation.Start(swatch, Swatch.ColorProperty);
            // At half a second R is about 0.5, hence the 0.4 to 0.6 range.
            Ui("ui wait 0.5");
            var half = (Color)swatch.GetValue(Swatch.ColorProperty);
            Assert.InRange(half.ScR, 0.4f, 0.6f);
            // A further second passes the curves' end. The colour rests at opaque red, and
            // Completed has fired once.
            Ui("ui wait 1");
            Assert.Equal(Color.FromScArgb(1, 1, 0, 0), swatch.GetValue(Swatch.ColorProperty));
            Assert.Equal(1, completed);
        }
    }
}
