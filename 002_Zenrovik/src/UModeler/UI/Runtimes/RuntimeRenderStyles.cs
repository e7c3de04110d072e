/*
 * Declares the shared styles for runtime windows, context menus, and the close, minimize and
 * maximize buttons in a window's title bar. Each style is a static instance, built once from
 * property values plus triggers that override some of those values while their conditions hold.
 * The three title-bar button styles are based on SystemButton, so they inherit its size, margin,
 * padding and content template. They differ only in the icon set they switch between for the
 * normal, hovered and pressed states.
 */
namespace Zenrovik.UModeler.UI.Runtimes
{
    using UI.Data;
    using UI.Controls;
    using UI.Runtimes.Controls;
    using UI.Runtimes.Templates;

    internal static class RuntimeRenderStyles
    {
        /// <summary>
        /// Frames a window with a one-unit themed border and padding and no margin.
        /// WindowContentTemplate lays out the window's content.
        /// </summary>
        public static Style Window { get; } = new Style(typeof(UI.Window))
        {
            [UI.Control.BorderThicknessProperty] = new Thickness(1),
            [UI.Control.PaddingProperty] = new Thickness(1),
            [UI.Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(UI.RenderColors.Window.Border),
            [UI.Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(UI.RenderColors.Window.Background),
            [UI.FrameworkElement.MarginProperty] = UI.Data.Thickness.Empty,
            [UI.Controls.ContentControl.ContentTemplateProperty] = WindowContentTemplate.Default,

            Triggers =
            {
                new MultiTrigger
                {
                    // Both conditions must hold at once. Only a window that is both enabled and
                    // active gets the active border colour; any other window keeps the normal
                    // border brush.
                    Conditions =
                    {
                        { UI.FrameworkElement.IsEnabledProperty, true },
                        { UI.Window.IsActiveProperty, true },
                    },

                    Setters =
                    {
                        { UI.Control.BorderBrushProperty, ThemeColorBrush.FromThemeColor(UI.RenderColors.Window.BorderActive) },
                    }
                }
            }
        };

        /// <summary>
        /// Based on the shared RenderStyles.ContextMenu style, so everything that style sets is
        /// kept. Only the border thickness is overridden, to one unit on every side.
        /// </summary>
        public static Style ContextMenu { get; } = new Style(UI.RenderStyles.ContextMenu, typeof(UI.Controls.ContextMenu))
        {
            [UI.Control.BorderThicknessProperty] = new Thickness(1, 1, 1, 1),
        };

        /// <summary>
        /// Base for the title-bar buttons: a fixed 18 by 18 size, padding of 2, and not focusable.
        /// </summary>
        public static Style SystemButton { get; } = new Style(typeof(UI.Runtimes.Controls.SystemButton))
        {
            [UI.FrameworkElement.HeightProperty] = 18f,
            [UI.FrameworkElement.WidthProperty] = 18f,
            [UI.FrameworkElement.MarginProperty] = new UI.Data.Thickness(1, 2, 1, 2),
            [UI.Control.PaddingProperty] = new UI.Data.Thickness(2),
            [UI.FrameworkElement.IsFocusableProperty] = false,
            [UI.Controls.ContentControl.ContentTemplateProperty] = SystemButtonContentTemplate.Default,
        };

        /// <summary>
        /// Shows the winbtn_mac_close icon by default. The triggers below swap in the _h and _a
        /// variants.
        /// </summary>
        public static Style CloseButtonStyle { get; } = new Style(SystemButton, typeof(UI.Runtimes.Controls.SystemButton))
        {
            [UI.Runtimes.Controls.SystemButton.ImageSourceProperty] = new BuiltInIconPath("winbtn_mac_close"),

            Triggers =
            {
                new MultiTrigger
                {
                    // The hover look depends on IsMouseOver of an ancestor Panel, not of the
                    // button itself. So every button in that panel changes together while the
                    // pointer is anywhere over the panel. Requiring IsPressed to be false stops
                    // this trigger and the pressed trigger below from applying at the same time.
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, false),
                        new DataCondition("IsMouseOver", true) { Source = typeof(UI.Controls.Panel), SourceType = SourceType.Ancestor },
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_close_h") },
                    }
                },
                new MultiTrigger
                {
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, true),
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_close_a") },
                    }
                }
            }
        };

        /// <summary>
        /// Uses the same trigger pattern as CloseButtonStyle, switching between the winbtn_mac_min
        /// icons.
        /// </summary>
        public static Style MinimizeButtonStyle { get; } = new Style(SystemButton, typeof(UI.Runtimes.Controls.SystemButton))
        {
            [UI.Runtimes.Controls.SystemButton.ImageSourceProperty] = new BuiltInIconPath("winbtn_mac_min"),

            Triggers =
            {
                new MultiTrigger
                {
                    // As with the close button, hover is read from an ancestor Panel. It gives way
                    // to the pressed trigger, which needs only IsEnabled and IsPressed.
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, false),
                        new DataCondition("IsMouseOver", true) { Source = typeof(UI.Controls.Panel), SourceType = SourceType.Ancestor },
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_min_h") },
                    }
                },
                new MultiTrigger
                {
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, true),
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_min_a") },
                    }
                }
            }
        };

        /// <summary>
        /// Uses the same pattern again, for the winbtn_mac_max icons.
        /// </summary>
        public static Style MaximizeButtonStyle { get; } = new Style(SystemButton, typeof(UI.Runtimes.Controls.SystemButton))
        {
            [UI.Runtimes.Controls.SystemButton.ImageSourceProperty] = new BuiltInIconPath("winbtn_mac_max"),

            Triggers =
            {
                new MultiTrigger
                {
                    // A disabled button matches neither trigger and keeps the plain icon set on
                    // the style.
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, false),
                        new DataCondition("IsMouseOver", true) { Source = typeof(UI.Controls.Panel), SourceType = SourceType.Ancestor },
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_max_h") },
                    }
                },
                new MultiTrigger
                {
                    Conditions =
                    {
                        new PropertyCondition(UI.FrameworkElement.IsEnabledProperty, true),
                        new PropertyCondition(UI.Controls.ButtonBase.IsPressedProperty, true),
                    },

                    Setters =
                    {
                        { UI.Runtimes.Controls.SystemButton.ImageSourceProperty, new BuiltInIconPath("winbtn_mac_max_a") },
                    }
                }
            }
        };
    }
}
