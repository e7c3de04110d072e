/*
 * Builds the chrome of a runtime window as a tree of grids: an outer grid holds a padded inner
 * grid and a resize grip, and the inner grid stacks a title bar above the window's content. The
 * title bar centres the bound Title and puts the close, minimize, maximize and restore buttons on
 * the left. Each binding uses the templated window itself as its source, so the tree follows
 * Title, Padding and WindowState as they change.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Converters;
using Zenrovik.UModeler.UI.Data;
using Zenrovik.UModeler.UI.Runtimes.Controls;

namespace Zenrovik.UModeler.UI.Runtimes.Templates
{
    internal class WindowContentTemplate : ContentTemplate<Window>
    {
        public static WindowContentTemplate Default { get; } = new WindowContentTemplate();

        protected override FrameworkElement OnCreateTemplate(Window templatedParent)
        {
            var contentGrid = new Grid()
            {
                Items =
                {
                    new Grid()
                    {
                        // The window's Padding becomes this inner grid's margin, so it insets the
                        // title bar and the content but not the resize grip, which sits in the
                        // outer grid.
                        [FrameworkElement.MarginProperty] = new Binding("Padding") { Source = templatedParent },
                        Rows =
                        {
                            GridLengthType.Auto,
                            GridLengthType.Star
                        },
                        Items =
                        {
                            new Grid()
                            {
                                // Hit testing is switched on so pointer input anywhere on the
                                // title bar can hit this grid, including the empty space between
                                // the label and the buttons.
                                Name = "Template_DraggingElement",
                                IsHitTestVisible = true,
                                Items =
                                {
                                    new Label()
                                    {
                                        [Label.TextProperty] = new Binding("Title") { Source = templatedParent },
                                        [FrameworkElement.HorizontalAlignmentProperty] = HorizontalAlignment.Center
                                    },
                                    new StackPanel()
                                    {
                                        HorizontalAlignment = HorizontalAlignment.Left,
                                        Orientation = Orientation.Horizontal,
                                        Items =
                                        {
                                            new SystemButton()
                                            {
                                                // Buttons run left to right as close, minimize,
                                                // maximize and restore. Maximize and restore share
                                                // one style and bind to the same WindowState with
                                                // opposite converters, so exactly one shows: when
                                                // WindowState is Maximized the comparison yields
                                                // true, which shows restore and, inverted, hides
                                                // maximize, and any other state does the reverse.
                                                Style = RuntimeRenderStyles.CloseButtonStyle,
                                                Action = WindowActions.CloseAction
                                            },
                                            new SystemButton()
                                            {
                                                Style = RuntimeRenderStyles.MinimizeButtonStyle
                                            },
                                            new SystemButton()
                                            {
                                                [FrameworkElement.IsVisibleProperty] = new Binding("WindowState")
                                                {
                                                    ValueConverter = new ObjectComparisonToBooleanConverter() { Value = WindowState.Maximized, Inverse = true },
                                                    Source = templatedParent
                                                },
                                                Style = RuntimeRenderStyles.MaximizeButtonStyle,
                                                Action = WindowActions.MaximizeAction
                                            },
                                            new SystemButton()
                                            {
                                                [FrameworkElement.IsVisibleProperty] = new Binding("WindowState")
                                                {
                                                    ValueConverter = new ObjectComparisonToBooleanConverter() { Value = WindowState.Maximized },
                                                    Source = templatedParent
                                                },
                                                Style = RuntimeRenderStyles.MaximizeButtonStyle,
                                                Action = WindowActions.RestoreAction
                                            }
                                        }
                                    }
                                }
                            },
                            new ContentPresenter()
                            {
                                ClipToBounds = true,
                                [Grid.RowProperty] = 1
                            }
                        }
                    }
                }
            };

            // The grip is added after the tree is built and shares the outer grid's cell with the
            // padded inner grid. A margin of -4 pushes its edges 4 units past the outer grid on
            // every side, so a 300 by 200 window gets a grip area of 308 by 208.
            contentGrid.Items.Add(new ResizeGrip()
            {
                Margin = new Thickness(-4f),
                Name = "Template_ResizeGrip"
            });

            return contentGrid;
        }
    }
}
