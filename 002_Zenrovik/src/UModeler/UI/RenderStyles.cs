/*
 * Builds the static Style objects that give the UI controls their spacing, theme-colored brushes
 * and state-dependent looks, plus named text styles such as headings and paragraphs. Each style is
 * assembled once in a static initializer. Indexer entries map a property to a value, and a
 * Triggers list of property, data or multi-condition triggers swaps brushes while a control is
 * hovered, pressed, focused, selected or disabled. Styles reuse each other in two ways: Button and
 * the Windows context menu are built on a base style, and ListBox, TreeView and ComboBox carry
 * their item styles in Resources keyed by item type. Static initializers run in textual order, so
 * a style must be declared above any style that references it.
 */
#nullable enable
using System.Runtime.InteropServices;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Templates;

namespace Zenrovik.UModeler.UI
{
    /// <summary>
    /// Each style is a get-only auto-property or a private readonly field with an initializer, so
    /// it is created once and every read returns the same instance. Inside this class, simple names
    /// like ButtonBase, TextBox or Separator resolve to the style properties rather than the
    /// control types. That is why the control properties are reached as Controls.ButtonBase,
    /// Controls.TextBox and so on.
    /// </summary>
    public static class RenderStyles
    {
        /// <summary>
        /// Shared base for push buttons: a one-unit border, corner radius 3, padding, margin and
        /// the Button theme brushes. It carries no Style attribute; Button below is built on it via
        /// new Style(ButtonBase, typeof(Button)). It must stay declared above Button, or Button
        /// would receive a null base during static initialization.
        /// </summary>
        public static Style ButtonBase
        {
            get;
        }
            = new Style(typeof(ButtonBase))
            {
                Name = nameof(ButtonBase),
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.CornerRadiusProperty] = new Thickness(3),
                [Control.PaddingProperty] = new Thickness(5, 3, 5, 3),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Border),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Background),
                Triggers =
                {
                    new MultiTrigger
                    {
                        // The hover look needs both enabled and mouse-over. A disabled button
                        // under the mouse therefore never takes the hover brushes and only matches
                        // the IsEnabled false trigger further down. That trigger is also the only
                        // one here that changes Foreground. Pressed is a separate single-condition
                        // trigger on Controls.ButtonBase.IsPressedProperty.
                        Conditions =
                        {
                            { FrameworkElement.IsEnabledProperty, true },
                            { FrameworkElement.IsMouseOverProperty, true }
                        },
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BackgroundHover)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BorderHover)
                            }
                        }
                    },
                    new PropertyTrigger(Controls.ButtonBase.IsPressedProperty, true)
                    {
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BackgroundPressed)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BorderPressed)
                            }
                        }
                    },
                    new PropertyTrigger(FrameworkElement.IsEnabledProperty, false)
                    {
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BackgroundDisabled)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BorderDisabled)
                            },
                            {
                                Control.ForegroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.ForegroundDisabled)
                            }
                        }
                    }
                }
            };

        /// <summary>
        /// Tagged for Label but holds no setters or triggers, so a Label given this style gets no
        /// values from it. The Label-targeted styles that carry real settings (LabelWithMargin, the
        /// headings, Paragraph) are all untagged.
        /// </summary>
        [Style(typeof(Label))]
        public static Style Label
        {
            get;
        }
            = new Style(typeof(Label));

        /// <summary>
        /// Untagged Label variant whose only setting is a margin. Its first and third components
        /// are 4, one more than the 3 that buttons, text boxes and combo boxes use in those
        /// positions.
        /// </summary>
        public static Style LabelWithMargin
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [FrameworkElement.MarginProperty] = new Thickness(4, 2, 4, 2)
            };

        /// <summary>
        /// Tagged for Button and built on ButtonBase, so it inherits every setter and the hover,
        /// pressed and disabled triggers and only adds its own Name. A change meant for all push
        /// buttons belongs in ButtonBase, not here.
        /// </summary>
        [Style(typeof(Button))]
        public static Style Button
        {
            get;
        }
            = new Style(ButtonBase, typeof(Button))
            {
                Name = nameof(Button)
            };

        /// <summary>
        /// Repeats ButtonBase's setters instead of deriving from it, so edits to ButtonBase do not
        /// reach toggle buttons and the two lists must be kept in step by hand. It has neither an
        /// IsPressed nor a disabled trigger; the checked state reuses the pressed brushes instead.
        /// </summary>
        [Style(typeof(ToggleButton))]
        public static Style ToggleButton
        {
            get;
        }
            = new Style(typeof(ToggleButton))
            {
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.CornerRadiusProperty] = new Thickness(3),
                [Control.PaddingProperty] = new Thickness(5, 3, 5, 3),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Border),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Background),
                Triggers =
                {
                    new MultiTrigger
                    {
                        // Hover also requires IsChecked false, so hover and checked never both set
                        // Background and BorderBrush. Example: an enabled, hovered, unchecked
                        // toggle shows BackgroundHover. Once checked, the same toggle shows
                        // BackgroundPressed whether the mouse is over it or not.
                        Conditions =
                        {
                            { FrameworkElement.IsEnabledProperty, true },
                            { FrameworkElement.IsMouseOverProperty, true },
                            { Controls.ToggleButton.IsCheckedProperty, false }
                        },
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BackgroundHover)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BorderHover)
                            }
                        }
                    },
                    new PropertyTrigger(Controls.ToggleButton.IsCheckedProperty, true)
                    {
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BackgroundPressed)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.Button.BorderPressed)
                            }
                        }
                    }
                }
            };

        /// <summary>
        /// Swaps in the checkbox content template, left-aligns content inside it and zeroes
        /// padding. It keeps the same 3/2 margin pattern used by buttons and text boxes.
        /// </summary>
        [Style(typeof(CheckBox))]
        public static Style CheckBox
        {
            get;
        }
            = new Style(typeof(CheckBox))
            {
                [ContentControl.ContentTemplateProperty] = CheckBoxContentTemplate.Default,
                [ContentControl.HorizontalContentAlignmentProperty] = HorizontalAlignment.Left,
                [Control.PaddingProperty] = new Thickness(0, 0, 0, 0),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2)
            };

        /// <summary>
        /// Menu items get their own content template, a left-aligned header and explicit hit-test
        /// visibility. Their one trigger highlights an enabled, hovered item with the list
        /// selection color Item.BackgroundSelected, so menus have no separate hover color of their
        /// own.
        /// </summary>
        [Style(typeof(MenuItem))]
        public static Style MenuItem
        {
            get;
        }
            = new Style(typeof(MenuItem))
            {
                [Control.PaddingProperty] = new Thickness(2, 2, 2, 2),
                [FrameworkElement.MarginProperty] = new Thickness(2, 1, 2, 1),
                [Controls.MenuItem.HorizontalHeaderAlignmentProperty] = HorizontalAlignment.Left,
                [ContentControl.ContentTemplateProperty] = MenuItemContentTemplate.Default,
                [FrameworkElement.IsHitTestVisibleProperty] = true,
                Triggers =
                {
                    new MultiTrigger
                    {
                        // Conditions here are written as PropertyCondition objects rather than the
                        // (property, value) pairs used in the button styles. Both forms are added
                        // to the same Conditions collection and can be mixed, as ListBoxItem does
                        // with DataCondition.
                        Conditions =
                        {
                            new PropertyCondition(FrameworkElement.IsEnabledProperty, true),
                            new PropertyCondition(FrameworkElement.IsMouseOverProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) }
                        }
                    }
                }
            };

        /// <summary>
        /// Text boxes are vertically centered, show the text cursor and change brushes on hover and
        /// on keyboard focus. A Multiline text box switches VerticalAlignment to Stretch through
        /// the last trigger, so it fills the height it is given instead of sitting centered.
        /// </summary>
        [Style(typeof(TextBox))]
        public static Style TextBox
        {
            get;
        }
            = new Style(typeof(TextBox))
            {
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.CornerRadiusProperty] = new Thickness(3),
                [Control.PaddingProperty] = new Thickness(3, 2, 3, 1),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.TextBox.Border),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.TextBox.Background),
                [FrameworkElement.VerticalAlignmentProperty] = VerticalAlignment.Center,
                [FrameworkElement.IsHitTestVisibleProperty] = true,
                [FrameworkElement.CursorProperty] = Cursors.Text,
                Triggers =
                {
                    new MultiTrigger
                    {
                        // Hover requires that the box is not keyboard focused. Once focused, only
                        // the focused brushes match, and moving the mouse over a focused box does
                        // not bring back the hover colors.
                        Conditions =
                        {
                            { FrameworkElement.IsMouseOverProperty, true },
                            { FrameworkElement.IsKeyboardFocusedProperty, false }
                        },
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BackgroundHover)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BorderHover)
                            }
                        }
                    },
                    new PropertyTrigger(FrameworkElement.IsKeyboardFocusedProperty, true)
                    {
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BackgroundFocused)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BorderFocused)
                            }
                        }
                    },
                    new PropertyTrigger(Controls.TextBox.MultilineProperty, true)
                    {
                        Setters =
                        {
                            { FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch }
                        }
                    }
                }
            };

        /// <summary>
        /// Matches TextBox padding, margin, alignment and cursor, but draws colors from
        /// RenderColors.PasswordBox. It has no multiline trigger and no explicit hit-test setter.
        /// </summary>
        [Style(typeof(PasswordBox))]
        public static Style PasswordBox
        {
            get;
        }
            = new Style(typeof(PasswordBox))
            {
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.CornerRadiusProperty] = new Thickness(3),
                [Control.PaddingProperty] = new Thickness(3, 2, 3, 1),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.Border),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.Background),
                [FrameworkElement.VerticalAlignmentProperty] = VerticalAlignment.Center,
                [FrameworkElement.CursorProperty] = Cursors.Text,
                Triggers =
                {
                    new PropertyTrigger(FrameworkElement.IsMouseOverProperty, true)
                    {
                        // This hover trigger has a single condition, unlike the TextBox one. A
                        // focused password box under the mouse therefore matches both this trigger
                        // and the focus trigger below, and each sets Background and BorderBrush.
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.BackgroundHover)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.BorderHover)
                            }
                        }
                    },
                    new PropertyTrigger(FrameworkElement.IsKeyboardFocusedProperty, true)
                    {
                        Setters =
                        {
                            {
                                Control.BackgroundProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.BackgroundFocused)
                            },
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.PasswordBox.BorderFocused)
                            }
                        }
                    }
                }
            };

        /// <summary>
        /// Untagged item style that reaches list items through the Resources entry in ListBox, so
        /// it must stay declared above ListBox. Content is bound to the item's own DataContext, so
        /// each row displays the data object assigned to it.
        /// </summary>
        public static Style ListBoxItem
        {
            // Selected rows take one of two looks, depending on IsKeyboardFocused read from an
            // ancestor ItemsControl. While the list holds keyboard focus they use the Focused
            // background and foreground; otherwise they use the Selected colors. Hover only paints
            // enabled, unselected rows, so it never hides a selection.
            get;
        }
            = new Style(typeof(ListBoxItem))
            {
                [ContentControl.HorizontalContentAlignmentProperty] = HorizontalAlignment.Left,
                [Control.PaddingProperty] = new Thickness(3),
                [ContentControl.ContentProperty] = new Binding("DataContext") { SourceType = SourceType.Self },
                Triggers =
                {
                    new PropertyTrigger(ItemsControl.AlternationIndexProperty, 1)
                    {
                        // Only an AlternationIndex of exactly 1 recolors the row; 0 or any other
                        // value leaves Background to the other triggers. Example: with indices
                        // cycling 0, 1, 0, 1, the second and fourth rows get BackgroundOdd. A
                        // selected second row matches this trigger and a selection trigger, and
                        // both set Background.
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundOdd) }
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new DataCondition("IsKeyboardFocused", true){ SourceType = SourceType.Ancestor, Source = typeof(ItemsControl) },
                            new PropertyCondition(SelectorItem.IsSelectedProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundFocused) },
                            { Control.ForegroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.ForegroundFocused) },
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new DataCondition("IsKeyboardFocused", false){ SourceType = SourceType.Ancestor, Source = typeof(ItemsControl) },
                            new PropertyCondition(SelectorItem.IsSelectedProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                            { Control.ForegroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.ForegroundSelected) },
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new PropertyCondition(FrameworkElement.IsEnabledProperty, true),
                            new PropertyCondition(FrameworkElement.IsMouseOverProperty, true),
                            new PropertyCondition(SelectorItem.IsSelectedProperty, false),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundHover) },
                        }
                    }
                }
            };

        /// <summary>
        /// Sets the items template, a one-unit border in ListBox colors and the shared
        /// SelectorAdorners layer from RenderInternalStyles. The Resources entry keyed by
        /// typeof(ListBoxItem) supplies ListBoxItem to the items. Because that style has no Style
        /// attribute, this entry is the only link in this file between the list and its item style.
        /// </summary>
        [Style(typeof(ListBox))]
        public static Style ListBox
        {
            get;
        }
            = new Style(typeof(ListBox))
            {
                [ItemsControl.ItemsTemplateProperty] = ListBoxItemsTemplate.Default,
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.ListBox.Border),
                [Control.PaddingProperty] = new Thickness(3),
                [Adorner.LayerProperty] = RenderInternalStyles.SelectorAdorners,
                Triggers =
                {
                    new PropertyTrigger(FrameworkElement.IsKeyboardFocusedProperty, true)
                    {
                        // Only the border reacts to focus, turning AccentColor. At the same time,
                        // the ancestor IsKeyboardFocused conditions in ListBoxItem switch selected
                        // rows from the Selected to the Focused colors.
                        Setters =
                        {
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.AccentColor)
                            },
                        }
                    },
                },
                Resources =
                {
                    { typeof(ListBoxItem), ListBoxItem }
                }
            };

        /// <summary>
        /// Uses the same alternation, focus-dependent selection and hover triggers as ListBoxItem.
        /// Content comes through TreeViewItemContentTemplate instead of a DataContext binding, and
        /// no padding is set. Selection colors must be edited in both styles to keep lists and
        /// trees alike.
        /// </summary>
        public static Style TreeViewItem
        {
            get;
        }
            = new Style(typeof(TreeViewItem))
            {
                [ContentControl.HorizontalContentAlignmentProperty] = HorizontalAlignment.Left,
                [ContentControl.ContentTemplateProperty] = TreeViewItemContentTemplate.Default,
                Triggers = {
                    new PropertyTrigger(ItemsControl.AlternationIndexProperty, 1)
                    {
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundOdd) }
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new DataCondition("IsKeyboardFocused", true){ SourceType = SourceType.Ancestor, Source = typeof(ItemsControl) },
                            new PropertyCondition(SelectorItem.IsSelectedProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundFocused) },
                            { Control.ForegroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.ForegroundFocused) },
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new DataCondition("IsKeyboardFocused", false){ SourceType = SourceType.Ancestor, Source = typeof(ItemsControl) },
                            new PropertyCondition(SelectorItem.IsSelectedProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                            { Control.ForegroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.ForegroundSelected) },
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new PropertyCondition(FrameworkElement.IsEnabledProperty, true),
                            new PropertyCondition(FrameworkElement.IsMouseOverProperty, true),
                            new PropertyCondition(SelectorItem.IsSelectedProperty, false),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundHover) },
                        }
                    }
                }
            };

        /// <summary>
        /// Mirrors ListBox with TreeView border colors and the tree items template. Its Resources
        /// entry supplies TreeViewItem by type, so TreeViewItem must stay declared above it.
        /// </summary>
        [Style(typeof(TreeView))]
        public static Style TreeView
        {
            get;
        }
            = new Style(typeof(TreeView))
            {
                [ItemsControl.ItemsTemplateProperty] = TreeViewItemsTemplate.Default,
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.TreeView.Border),
                [Control.PaddingProperty] = new Thickness(3),
                [Adorner.LayerProperty] = RenderInternalStyles.SelectorAdorners,
                Triggers =
                {
                    new PropertyTrigger(FrameworkElement.IsKeyboardFocusedProperty, true)
                    {
                        // Focus on the tree turns its border AccentColor. The ancestor
                        // IsKeyboardFocused conditions in TreeViewItem flip selected rows to the
                        // Focused colors in step with it.
                        Setters =
                        {
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.AccentColor)
                            },
                        }
                    },
                },
                Resources =
                {
                    { typeof(TreeViewItem), TreeViewItem }
                }
            };

        /// <summary>
        /// Style for the ContentControl that ComboBox assigns through SelectedContentStyleProperty;
        /// it is untagged and reached only from there. Margin is Thickness.Empty and Content binds
        /// to the control's own DataContext, so the control displays whatever data object it is
        /// given.
        /// </summary>
        public static Style ComboBoxSelectedContentStyle
        {
            get;
        }
            = new Style(typeof(ContentControl))
            {
                [Control.PaddingProperty] = new Thickness(3, 2, 3, 2),
                [FrameworkElement.MarginProperty] = Thickness.Empty,
                [FrameworkElement.HorizontalAlignmentProperty] = HorizontalAlignment.Left,
                [ContentControl.ContentProperty] = new Binding("DataContext") { SourceType = SourceType.Self }
            };

        /// <summary>
        /// Drop-down items share the odd-row background and selected color with list items. They
        /// have no hover trigger and no ancestor-focus condition. IsSelecting is the only state
        /// that also changes Foreground.
        /// </summary>
        public static Style ComboBoxItem
        {
            get;
        }
            = new Style(typeof(ComboBoxItem))
            {
                [ContentControl.HorizontalContentAlignmentProperty] = HorizontalAlignment.Left,
                [Control.PaddingProperty] = new Thickness(3),
                [ContentControl.ContentProperty] = new Binding("DataContext") { SourceType = SourceType.Self },
                Triggers =
                {
                    new PropertyTrigger(ItemsControl.AlternationIndexProperty, 1)
                    {
                        // The selection MultiTrigger below has a single condition, so it behaves
                        // like a plain property trigger. A selected item that is also IsSelecting
                        // matches both triggers, and both set Background.
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundOdd) }
                        }
                    },
                    new MultiTrigger
                    {
                        Conditions =
                        {
                            new PropertyCondition(SelectorItem.IsSelectedProperty, true),
                        },
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                        }
                    },
                    new PropertyTrigger(Controls.ComboBoxItem.IsSelectingProperty, true)
                    {
                        Setters =
                        {
                            { Control.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundFocused) },
                            { Control.ForegroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.ForegroundFocused) },
                        }
                    }
                }
            };

        /// <summary>
        /// At rest it uses text-box border brushes with a button-colored fill and aligns to the
        /// top. It references ComboBoxSelectedContentStyle and, through Resources, ComboBoxItem, so
        /// both must be declared above it.
        /// </summary>
        [Style(typeof(ComboBox))]
        public static Style ComboBox
        {
            get;
        }
            = new Style(typeof(ComboBox))
            {
                [FrameworkElement.VerticalAlignmentProperty] = VerticalAlignment.Top,
                [ItemsControl.ItemsTemplateProperty] = ComboBoxItemsTemplate.Default,
                [ItemsControl.PanelTemplateProperty] = ComboBoxPanelTemplate.Default,
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.TextBox.Border),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Background),
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.CornerRadiusProperty] = new Thickness(3, 3, 3, 3),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.PaddingProperty] = new Thickness(2),
                [Controls.ComboBox.SelectedContentStyleProperty] = ComboBoxSelectedContentStyle,
                [FrameworkElement.IsHitTestVisibleProperty] = true,
                Triggers =
                {
                    new MultiTrigger
                    {
                        // Focus is tested with IsKeyboardFocusWithin, so the focused border stays
                        // while focus sits on an element inside the combo box. The hover border
                        // appears only when no such focus exists. Unlike TextBox, neither trigger
                        // changes Background.
                        Conditions =
                        {
                            { FrameworkElement.IsMouseOverProperty, true },
                            { FrameworkElement.IsKeyboardFocusWithinProperty, false }
                        },
                        Setters =
                        {
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BorderHover)
                            }
                        }
                    },
                    new PropertyTrigger(FrameworkElement.IsKeyboardFocusWithinProperty, true)
                    {
                        Setters =
                        {
                            {
                                Control.BorderBrushProperty,
                                ThemeColorBrush.FromThemeColor(RenderColors.TextBox.BorderFocused)
                            }
                        }
                    },
                },
                Resources =
                {
                    { typeof(ComboBoxItem), ComboBoxItem }
                }
            };

        /// <summary>
        /// Only padding is styled; no brushes are set for sliders here.
        /// </summary>
        [Style(typeof(Slider))]
        public static Style Slider
        {
            get;
        }
            = new Style(typeof(Slider))
            {
                [Control.PaddingProperty] = new Thickness(3),
            };

        /// <summary>
        /// Only swaps the content template. GroupBox below sets its own GroupBoxContentTemplate
        /// instead of building on this style.
        /// </summary>
        [Style(typeof(HeaderedContentControl))]
        public static Style HeaderedContentControl
        {
            get;
        }
            = new Style(typeof(HeaderedContentControl))
            {
                [ContentControl.ContentTemplateProperty] = HeaderedContentControlContentTemplate.Default
            };

        /// <summary>
        /// Outer frame of a group box, with GroupBox colors, a one-unit border, corner radius 3 and
        /// its own content template. The inner area's colors live in the separate GroupBoxContent
        /// style.
        /// </summary>
        [Style(typeof(GroupBox))]
        public static Style GroupBox
        {
            get;
        }
            = new Style(typeof(GroupBox))
            {
                [Control.PaddingProperty] = new Thickness(3),
                [FrameworkElement.MarginProperty] = new Thickness(3, 2, 3, 2),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Background),
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Border),
                [Control.CornerRadiusProperty] = new Thickness(3),
                [ContentControl.ContentTemplateProperty] = GroupBoxContentTemplate.Default
            };

        /// <summary>
        /// Targets Control rather than GroupBox and carries no Style attribute. It sets the inner
        /// content colors with a one-unit border but no corner radius or margin.
        /// </summary>
        public static Style GroupBoxContent
        {
            get;
        }
            = new Style(typeof(Control))
            {
                [Control.PaddingProperty] = new Thickness(1),
                [Control.BorderThicknessProperty] = new Thickness(1),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Content.Background),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Content.Border),
            };

        /// <summary>
        /// Width is fixed at 3 as a float, with the horizontal resize cursor and explicit hit-test
        /// visibility. Only Foreground is colored.
        /// </summary>
        [Style(typeof(GridSplitter))]
        public static Style GridSplitter
        {
            get;
        }
            = new Style(typeof(GridSplitter))
            {
                [Control.ForegroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GridSplitter.Foreground),
                [FrameworkElement.WidthProperty] = 3f,
                [FrameworkElement.IsHitTestVisibleProperty] = true,
                [FrameworkElement.CursorProperty] = Cursors.ResizeHorizontal
            };

        /// <summary>
        /// Height 3 as a float. This style is also the base of the separator style inside
        /// contextMenu, so contextMenu must stay declared below it.
        /// </summary>
        [Style(typeof(Separator))]
        public static Style Separator
        {
            get;
        }
            = new Style(typeof(Separator))
            {
                [FrameworkElement.HeightProperty] = 3.0f,
                [Controls.Separator.ForegroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Separator.Foreground),
            };

        /// <summary>
        /// Platform-neutral context menu with vertical-only padding and ContextMenu colors. Its
        /// Separator resource is built on Separator, repeats height 3 and swaps in
        /// ContextMenu.Separator, so separators inside menus take that color instead of the
        /// free-standing separator color.
        /// </summary>
        private static readonly Style contextMenu
            = new Style(typeof(ContextMenu))
            {
                [Control.PaddingProperty] = new Thickness(0, 1, 0, 1),
                [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.ContextMenu.Background),
                [Control.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.ContextMenu.Border),
                Resources =
                {
                    {
                        typeof(Separator),
                        new Style(Separator, typeof(Separator))
                        {
                            [FrameworkElement.HeightProperty] = 3.0f,
                            [Controls.Separator.ForegroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.ContextMenu.Separator),
                        }
                    }
                }
            };

        /// <summary>
        /// Builds on contextMenu, inheriting its brushes and separator resource. It replaces
        /// padding with nonzero values on every side and adds a one-unit border.
        /// </summary>
        private static readonly Style contextMenuWindows
            = new Style(contextMenu, typeof(ContextMenu))
            {
                [Control.PaddingProperty] = new Thickness(1, 2, 1, 2),
                [Control.BorderThicknessProperty] = new Thickness(1),
            };

        /// <summary>
        /// The platform check runs once, during static initialization, and every later read returns
        /// the chosen instance. Example: on Windows it yields contextMenuWindows with padding (1,
        /// 2, 1, 2) and border thickness 1; elsewhere it yields contextMenu with padding (0, 1, 0,
        /// 1) and no border thickness set here.
        /// </summary>
        [Style(typeof(ContextMenu))]
        public static Style ContextMenu
        {
            get;
        }
                = RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? contextMenuWindows : contextMenu;

        /// <summary>
        /// The six heading styles target Label, set bold and a FontUtility heading size, and add a
        /// margin whose fourth component drops by one per level. That value is 6 at level 1 and 5
        /// at level 2, down to 1 at level 6.
        /// </summary>
        public static Style HeadingLevel1
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel1,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 6),
            };

        public static Style HeadingLevel2
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel2,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 5),
            };

        public static Style HeadingLevel3
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel3,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 4),
            };

        public static Style HeadingLevel4
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel4,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 3),
            };

        public static Style HeadingLevel5
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel5,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 2),
            };

        /// <summary>
        /// The last heading shares its margin of 1 with Paragraph; only the bold style and the
        /// FontUtility size set them apart.
        /// </summary>
        public static Style HeadingLevel6
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.HeadingLevel6,
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 1),
            };

        /// <summary>
        /// Body text sets FontUtility.Paragraph as the size and leaves FontStyle unset, unlike the
        /// headings, which all force bold.
        /// </summary>
        public static Style Paragraph
        {
            get;
        }
            = new Style(typeof(Label))
            {
                [Zenrovik.UModeler.UI.Controls.FontUtility.FontSizeProperty] = Zenrovik.UModeler.UI.Controls.FontUtility.Paragraph,
                [FrameworkElement.MarginProperty] = new Thickness(0, 0, 0, 1),
            };

        /// <summary>
        /// Groups styles for types in the Views namespace under RenderStyles.Views, kept apart from
        /// the control styles above.
        /// </summary>
        public static class Views
        {
            /// <summary>
            /// The type is fully qualified because, inside this class, ModelessViewBase names the
            /// property below and Views names this nested class. A shorter form would therefore
            /// resolve to the wrong symbol.
            /// </summary>
            [Style(typeof(Zenrovik.UModeler.UI.Views.ModelessViewBase))]
            public static Style ModelessViewBase
            {
                get;
            }
                 = new Style(typeof(Zenrovik.UModeler.UI.Views.ModelessViewBase))
                 {
                     [Control.PaddingProperty] = new Thickness(10)
                 };
        }
    }
}
