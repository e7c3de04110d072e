/*
 * Builds the visual tree a GroupBox uses: a two-row grid with a clickable header on top and a
 * bordered content area below. The header row sizes to the header button and the content row takes
 * the remaining height. The header presenter is bound by name to the GroupBox Header, and the
 * border holds a second presenter with no source set.
 */
namespace Zenrovik.UModeler.UI.Templates
{
    using Zenrovik.UModeler.UI.Controls;
    using Zenrovik.UModeler.UI.Data;

    public sealed class GroupBoxContentTemplate : ContentTemplate
    {
        /// <summary>
        /// Shared instance, so every GroupBox that uses the default template shares one template
        /// object.
        /// </summary>
        public static GroupBoxContentTemplate Default { get; } = new GroupBoxContentTemplate();

        public GroupBoxContentTemplate()
            : base(typeof(GroupBox))
        {
        }

        /// <summary>
        /// Runs each time the template is applied, so every call returns a new element tree.
        /// </summary>
        protected override FrameworkElement OnCreate(ContentControl templatedParent)
        {
            // The button has no Grid.RowProperty, so it falls into row 0 (the Auto row); the
            // border sets row 1 (the Star row).
            return new Grid
            {
                Rows =
                {
                    GridLengthType.Auto,
                    GridLengthType.Star
                },
                Items =
                {
                    new Button
                    {
                        // The name comes from nameof, so renaming the GroupBox member keeps the
                        // template in step with it.
                        Name = nameof(GroupBox.Template_Button),
                        Style = Style.Empty,
                        Background = null,
                        Height = 26,
                        HorizontalContentAlignment = HorizontalAlignment.Left,
                        Content = new ContentPresenter
                        {
                            [Grid.ColumnProperty] = 1,
                            [FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                            [FontUtility.FontSizeProperty] = 12,
                            Margin = new Thickness(5f, 5f, 0f, 5f),
                            HorizontalAlignment = HorizontalAlignment.Left,
                            Source = nameof(GroupBox.Header)
                        },
                        [FontUtility.FontStyleProperty] = UnityEngine.FontStyle.Bold,
                        [FontUtility.FontSizeProperty] = 12,
                    },
                    new Border
                    {
                        [Border.BorderThicknessProperty] = new Thickness(1),
                        [Border.BackgroundProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Content.Background),
                        [Border.BorderBrushProperty] = ThemeColorBrush.FromThemeColor(RenderColors.GroupBox.Content.Border),
                        [Grid.RowProperty] = 1,
                        Content = new ContentPresenter()
                    }
                }
            };
        }
    }
}
