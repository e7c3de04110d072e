/*
 * Builds a combo box from a selected-content area, a dropdown button to its right, and a popup
 * that hosts the items presenter passed in by the caller. The popup's width is bound to the combo
 * box's ActualWidth, and its top edge is anchored to the box's bottom edge, so the list opens
 * under the box at the box's width.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    public sealed class ComboBoxItemsTemplate : ItemsTemplate<ComboBox>
    {
        /// <summary>
        /// This style is public and static, so every dropdown button shares it. Its 1-unit left
        /// border, drawn in the combo box's own BorderBrush, separates the button from the selected
        /// content.
        /// </summary>
        public static readonly Style itemStyle = new Style(typeof(Button))
        {
            [Control.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.Button.Background),
            [Control.BorderBrushProperty] = new Binding("BorderBrush") { SourceType = SourceType.TemplatedParent },
            [Control.BorderThicknessProperty] = new Thickness(1f, 0f, 0f, 0f),
            [Control.PaddingProperty] = new Thickness(2f, 0f, 0f, 0f),
            [FrameworkElement.MarginProperty] = Thickness.Empty
        };

        public static ComboBoxItemsTemplate Default { get; } = new ComboBoxItemsTemplate();

        protected override FrameworkElement OnCreateTemplate(ComboBox templatedParent, ItemsPresenter itemsPresenter)
        {
            // The button is not focusable, so clicking it does not move keyboard focus onto the
            // button.
            var dropdownButton = new Button()
            {
                Name = "Template_DropdownButton",
                [Grid.ColumnProperty] = 1,
                Content = new Image()
                {
                    ImageSource = new BuiltInIconPath("Icon Dropdown"),
                    Margin = new Thickness(0f)
                },
                Style = itemStyle,
                IsFocusable = false
            };

            var grid = new Grid()
            {
                Columns =
                {
                    GridLengthType.Star,
                    GridLengthType.Auto
                },
                Items =
                {
                    new ContentControl()
                    {
                        // Column 0 is Star, so this area takes all the width the Auto-sized button
                        // leaves: a 150-wide box with a 20-wide button leaves 130.
                        Name = "Template_SelectedContent"
                    },

                    dropdownButton,

                    new Popup()
                    {
                        Name = "Template_Popup",
                        [FrameworkElement.WidthProperty] = new Binding("ActualWidth") { Source = templatedParent },
                        MinWidth = 120.0f,
                        Content = itemsPresenter,
                        Target = templatedParent,
                        TargetAnchor = Anchor.Bottom,
                        Anchor = Anchor.Top
                    }
                }
            };

            return grid;
        }
    }
}
