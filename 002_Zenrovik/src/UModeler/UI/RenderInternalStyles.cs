/*
 * Defines the drop indicator that selector items show while an item is being moved, as two static
 * styles driven by the item's move state. The adorner style hides the adorner when no move is in
 * progress and shifts its margin or padding for each insert position. The inner border style draws
 * a 4-unit line above or below, or a translucent selected-colour block for a first-child drop, and
 * indents it by the target's Indent when the target is a tree view item. Both styles are built
 * once and shared by every adorner collection the provider creates.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Converters;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI
{
    internal static class RenderInternalStyles
    {
        /// <summary>
        /// Reads move state and placement target from the adorner itself. Triggers are independent,
        /// so several can apply together: InsertBefore on a non-first item stays visible and also
        /// gets the top -2 margin.
        /// </summary>
        private static readonly Style adornerStyle = new Style(typeof(Adorner))
        {
            Triggers =
            {
                new DataTrigger($"{SelectorItem.MoveStateProperty}", MoveState.None)
                {
                    // Only the None state hides the adorner; every other move state leaves it
                    // visible.
                    SourceType =  SourceType.Self,
                    Setters =
                    {
                        { FrameworkElement.IsVisibleProperty, false }
                    }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertBefore)
                        {
                            // Overlaps the gap above by 2 for an insert before; skipped when the
                            // placement target is first in its panel.
                            SourceType =  SourceType.Self
                        },
                        new DataCondition($"{nameof(Adorner.PlacementTarget)}.{Panel.IsFirstProperty}", false)
                        {
                            SourceType = SourceType.Self
                        }
                    },
                    Setters =
                    {
                        { FrameworkElement.MarginProperty, new Thickness(top: -2) }
                    }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertAfter)
                        {
                            // Mirror of the insert-before case: a bottom -2 margin, skipped when
                            // the placement target is last in its panel.
                            SourceType =  SourceType.Self
                        },
                        new DataCondition($"{nameof(Adorner.PlacementTarget)}.{Panel.IsLastProperty}", false)
                        {
                            SourceType = SourceType.Self
                        }
                    },
                    Setters =
                    {
                        { FrameworkElement.MarginProperty, new Thickness(bottom: -2) }
                    }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.LastChild)
                        {
                            // A MultiTrigger with one condition, so it fires on LastChild alone;
                            // the 2-unit bottom padding sits with the border's 4-unit bottom line
                            // for the same state.
                            SourceType =  SourceType.Self
                        }
                    },
                    Setters =
                    {
                        { Adorner.PaddingProperty, new Thickness(bottom: 2) }
                    }
                }
            }
        };

        /// <summary>
        /// Every condition here uses an Adorner ancestor as its source, so the border reacts to the
        /// enclosing adorner's move state and placement target rather than to its own properties.
        /// </summary>
        private static readonly Style adornerBoderStyle = new Style(typeof(Border))
        {
            Triggers =
            {
                new MultiTrigger
                {
                    // FirstChild on a tree view item: no line, a half-opaque block in the selected
                    // background colour, indented to the target's Indent.
                    Conditions =
                    {
                        new DataCondition(nameof(Adorner.PlacementTarget), true)
                        {
                            // The placement target goes through IsTreeViewItemConverter.True and
                            // is compared with true, so this holds only when the target is a
                            // TreeViewItem or a subclass of it.
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner),
                            ValueConverter = IsTreeViewItemConverter.True
                        },
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.FirstChild)
                        {
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        }
                    },

                    Setters =
                    {
                        { FrameworkElement.MarginProperty, new Binding($"{nameof(Adorner.PlacementTarget)}.Indent")
                        {
                            ValueConverter = new IndentToThickessConverter(),
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        } },
                        { Border.BorderThicknessProperty, Thickness.Empty },
                        { Border.BackgroundProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                        { FrameworkElement.OpacityProperty, 0.5f },
                    }
                },

                new DataTrigger($"{SelectorItem.MoveStateProperty}", MoveState.LastChild)
                {
                    SourceType =  SourceType.Ancestor,
                    Source = typeof(Adorner),
                    Setters =
                    {
                        { Border.BorderThicknessProperty, new Thickness(bottom: 4) },
                        { Border.BorderBrushProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                    }
                },

                new MultiTrigger
                {
                    Conditions =
                    {
                        new DataCondition(nameof(Adorner.PlacementTarget), true)
                        {
                            // InsertBefore on a tree view item: a 4-unit top line whose margin is
                            // bound to the target's Indent through IndentToThickessConverter, so
                            // it follows the item's nesting.
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner),
                            ValueConverter = IsTreeViewItemConverter.True
                        },
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertBefore)
                        {
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        }
                    },
                    Setters =
                    {
                        { FrameworkElement.MarginProperty, new Binding($"{nameof(Adorner.PlacementTarget)}.Indent")
                        {
                            ValueConverter = new IndentToThickessConverter(),
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        } },
                        { Border.BorderThicknessProperty, new Thickness(top: 4) },
                        { Border.BorderBrushProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) }
                    }
                },

                new MultiTrigger
                {
                    Conditions =
                    {
                        new DataCondition(nameof(Adorner.PlacementTarget), true)
                        {
                            // Non-tree counterpart of the previous trigger: the same top line with
                            // no indent margin. A null placement target makes both converters
                            // return false, so neither variant applies.
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner),
                            ValueConverter = IsTreeViewItemConverter.False
                        },
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertBefore)
                        {
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        }
                    },

                    Setters =
                    {
                        { Border.BorderThicknessProperty, new Thickness(top: 4) },
                        { Border.BorderBrushProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) }
                    }
                },

                new MultiTrigger
                {
                    Conditions =
                    {
                        new DataCondition(nameof(Adorner.PlacementTarget), true)
                        {
                            // InsertAfter on a tree view item: a 4-unit bottom line with the same
                            // indent-bound margin as the insert-before case.
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner),
                            ValueConverter = IsTreeViewItemConverter.True
                        },
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertAfter)
                        {
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        }
                    },
                    Setters =
                    {
                        { FrameworkElement.MarginProperty, new Binding($"{nameof(Adorner.PlacementTarget)}.Indent")
                        {
                            ValueConverter = new IndentToThickessConverter(),
                            SourceType = SourceType.Ancestor,
                            Source = typeof(Adorner)
                        } },
                        { Border.BorderThicknessProperty, new Thickness(bottom: 4) },
                        { Border.BorderBrushProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) },
                    }
                },

                new MultiTrigger
                {
                    Conditions =
                    {
                        new DataCondition(nameof(Adorner.PlacementTarget), true)
                        {
                            // Non-tree InsertAfter: a bottom line with no indent margin.
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner),
                            ValueConverter = IsTreeViewItemConverter.False
                        },
                        new DataCondition($"{SelectorItem.MoveStateProperty}", MoveState.InsertAfter)
                        {
                            SourceType =  SourceType.Ancestor,
                            Source = typeof(Adorner)
                        }
                    },

                    Setters =
                    {
                        { Border.BorderThicknessProperty, new Thickness(bottom: 4) },
                        { Border.BorderBrushProperty, ThemeColorBrush.FromThemeColor(RenderColors.Item.BackgroundSelected) }
                    }
                }
            }
        };

        /// <summary>
        /// The factory ignores its argument and builds a new collection with one adorner each time
        /// it runs, while every adorner it creates shares the two static styles above.
        /// </summary>
        public static ValueProvider<AdornerCollection> SelectorAdorners { get; } = new ValueProvider<AdornerCollection>(_ => new AdornerCollection
        {
            new Adorner
            {
                Style = adornerStyle,
                Content = new Border
                {
                    Style = adornerBoderStyle
                }
            }
        });

        /// <summary>
        /// Turns any value into a bool telling whether it is a TreeViewItem and whether that
        /// matches the instance's expected result.
        /// </summary>
        [SuppressMessage(category: "ReSharper", checkId: "MemberHidesStaticFromOuterClass")]
        private class IsTreeViewItemConverter : IValueConverter
        {
            public object Convert(object value, Type targetType)
            {
                // == binds tighter than &&, so this is value != null && (isTreeItem == result).
                // Worked example: a TreeViewItem gives true under True and false under False; a
                // non-tree value gives the reverse; null gives false under both.
                return value != null && typeof(TreeViewItem).IsAssignableFrom(value.GetType()) == result;
            }

            public object ConvertBack(object value, Type targetType)
            {
                // One-way only; any attempt to convert back throws.
                throw new NotSupportedException();
            }

            /// <summary>
            /// Only these two shared instances exist, because the constructor is private.
            /// </summary>
            public static IsTreeViewItemConverter True { get; } = new IsTreeViewItemConverter(true);
            public static IsTreeViewItemConverter False { get; } = new IsTreeViewItemConverter(false);

            private readonly bool result;

            private IsTreeViewItemConverter(bool result)
            {
                this.result = result;
            }
        }
    }
}
