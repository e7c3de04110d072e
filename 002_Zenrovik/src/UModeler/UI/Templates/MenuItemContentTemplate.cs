/*
 * Lays out a menu item as an icon column and a header label, both bound directly to the templated
 * menu item's Image, Header and header alignment properties.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    /// <summary>
    /// <see cref="MenuItem"/> 의 기본 템플릿입니다.
    /// </summary>
    internal sealed class MenuItemContentTemplate : ContentTemplate<MenuItem>
    {
        /// <summary>
        /// 기본 템플릿입니다.
        /// </summary>
        public static MenuItemContentTemplate Default { get; } = new MenuItemContentTemplate();

        protected override FrameworkElement OnCreateTemplate(MenuItem templatedParent)
        {
            // The first column is a fixed 20 units rather than Auto, so headers line up across
            // items whether or not they have an image. The 13 by 13 image fits inside that column
            // with room to spare.
            return new Grid()
            {
                Columns =
                {
                    20f,
                    GridLengthType.Star
                },
                Items =
                {
                    new Image()
                    {
                        // Uniform stretch keeps the icon's aspect ratio inside its 13 by 13 box.
                        [Grid.ColumnProperty] = 0,
                        Width = 13f,
                        Height = 13f,
                        StretchType = StretchType.Uniform,
                        [Image.ImageSourceProperty] = new Binding("Image") { Source = templatedParent }
                    },
                    new Label()
                    {
                        Margin = new Thickness(4f, 2f, 4f, 2f),
                        [Grid.ColumnProperty] = 1,
                        [Label.TextProperty] = new Binding("Header") { Source = templatedParent },
                        [FrameworkElement.HorizontalAlignmentProperty] = new Binding("HorizontalHeaderAlignment") { Source = templatedParent },
                        [FrameworkElement.VerticalAlignmentProperty] = new Binding("VerticalHeaderAlignment") { Source = templatedParent },
                        Style = RenderStyles.LabelWithMargin
                    }
                }
            };
        }
    }
}
