/*
 * Draws a check box as an icon column followed by the check box's content. The icon comes from one
 * static image style whose triggers read IsChecked, IsMouseOver and IsKeyboardFocused from the
 * templated parent and pick one of nine built-in icons. Every condition is resolved against
 * whichever check box owns the image, so the same style object is shared by all check boxes and
 * holds no per-instance state.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    internal class CheckBoxContentTemplate : ContentTemplate<CheckBox>
    {
        /// <summary>
        /// Triggers are grouped by IsChecked: true picks the on icons, false the background icons,
        /// and null the mixed icons, so a three-state check box needs no extra template. Each group
        /// has a normal, a hover and a focus variant. For example, IsChecked false with the mouse
        /// over and no keyboard focus matches only the second false trigger and shows
        /// toggle_bg_hover. Top alignment keeps the icon level with the first line when the content
        /// is taller than the icon.
        /// </summary>
        private static readonly Style imageStyle = new Style(typeof(Image))
        {
            [Image.VerticalAlignmentProperty] = VerticalAlignment.Top,
            Triggers =
            {
                new MultiTrigger()
                {
                    // A MultiTrigger needs every condition to hold, and the normal variant lists
                    // all three, so it does not match while the box is hovered or focused.
                    Conditions =
                    {
                        new DataCondition("IsChecked", true) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", false) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_on") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", true) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", true) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_on_hover") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", true) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", true) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_on_focus") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", false) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_bg") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", true) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", false) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_bg_hover") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", true) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_bg_focus") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", null) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", false) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", false) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_mixed_bg") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", null) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsMouseOver", true) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", false) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_mixed_bg_hover") } }
                },
                new MultiTrigger()
                {
                    Conditions =
                    {
                        new DataCondition("IsChecked", null) { SourceType = SourceType.TemplatedParent },
                        new DataCondition("IsKeyboardFocused", true) { SourceType = SourceType.TemplatedParent }
                    },
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("toggle_mixed_bg_focus") } }
                }
            }
        };

        /// <summary>
        /// This single shared instance holds no state of its own beyond the static style, so every
        /// check box can use it.
        /// </summary>
        public static CheckBoxContentTemplate Default { get; } = new CheckBoxContentTemplate();

        /// <summary>
        /// Column 0 sizes to the icon and column 1 takes the remaining width for the content. The
        /// content starts 4 units to the right of the icon and takes its horizontal alignment from
        /// the check box's HorizontalContentAlignment, so setting that property moves the content
        /// but never the icon.
        /// </summary>
        protected override FrameworkElement OnCreateTemplate(CheckBox templatedParent)
        {
            return new Grid()
            {
                Columns =
                {
                    GridLengthType.Auto,
                    GridLengthType.Star
                },
                Items =
                {
                    new Image() { Style = imageStyle },
                    new ContentPresenter()
                    {
                        Margin = new Thickness(4f, 0f, 0f, 0f),
                        [Grid.ColumnProperty] = 1,
                        [FrameworkElement.HorizontalAlignmentProperty] = new Binding("HorizontalContentAlignment") { Source = templatedParent }
                    }
                }
            };
        }
    }
}
