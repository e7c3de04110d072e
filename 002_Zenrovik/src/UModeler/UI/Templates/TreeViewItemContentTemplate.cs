/*
 * Builds one tree view row in three columns: an expand toggle, an optional icon and a text label,
 * all bound to the templated tree view item. The toggle's checked state is bound two-way to
 * IsExpanded, and its look comes from TreeViewItemCheckBoxContentTemplate.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Converters;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    internal class TreeViewItemContentTemplate : ContentTemplate<TreeViewItem>
    {
        public static TreeViewItemContentTemplate Default { get; } = new TreeViewItemContentTemplate();


        protected override FrameworkElement OnCreateTemplate(TreeViewItem templatedParent)
        {
            // Columns 0 and 1 size to the toggle and the icon, and column 2 takes the rest for the
            // label. The image's visibility is bound to its own ImageSource (Self), so it follows
            // whether the item supplies an icon. The label turns any Content into text through
            // ObjectToStringConverter.
            return new Grid()
            {
                [Grid.BackgroundProperty] = new Binding("Background") { SourceType = SourceType.TemplatedParent },
                Columns =
                {
                    GridLengthType.Auto,
                    GridLengthType.Auto,
                    GridLengthType.Star
                },
                Items =
                {
                    new ToggleButton()
                    {
                        // IsExpanded is bound ReadWrite, so clicking the toggle expands or
                        // collapses the item, and changes made elsewhere flip the arrow back.
                        // Indent becomes the toggle's margin through its converter, which pushes
                        // deeper rows to the right. Visibility follows Childs.Count through
                        // IntegerToBooleanConverter, and FallbackValue true keeps the toggle
                        // visible when that path cannot be resolved.
                        [Grid.ColumnProperty] = 0,
                        [ToggleButton.IsCheckedProperty] = new Binding("IsExpanded", BindingMode.ReadWrite) { SourceType = SourceType.TemplatedParent },
                        [Grid.MarginProperty] = new Binding("Indent") { SourceType = SourceType.TemplatedParent, ValueConverter =  new IndentToThickessConverter() },
                        [Grid.IsVisibleProperty] = new Binding("Childs.Count") { SourceType = SourceType.TemplatedParent, ValueConverter = new IntegerToBooleanConverter(), FallbackValue = true },
                        BorderThickness = Thickness.Empty,
                        Background = null,
                        InvisibleType = InvisibleType.Hidden,
                        IsFocusable = false,
                        ContentTemplate = TreeViewItemCheckBoxContentTemplate.Default
                    },
                    new Image()
                    {
                        [Grid.ColumnProperty] = 1,
                        [Image.ImageSourceProperty] = new Binding("ImageSource") { SourceType = SourceType.TemplatedParent },
                        [Grid.IsVisibleProperty] = new Binding("ImageSource") { SourceType = SourceType.Self, ValueConverter = ImageSourceToBooleanConverter.Default },
                        StretchType = StretchType.Uniform,
                        Width = 16f,
                        Height = 16f
                    },
                    new Label()
                    {
                        [Grid.ColumnProperty] = 2,
                        [Label.TextProperty] = new Binding("Content") { SourceType = SourceType.TemplatedParent, ValueConverter = ObjectToStringConverter.Default },
                        [FontUtility.ForegroundProperty] = new Binding("Foreground") { SourceType = SourceType.TemplatedParent },
                        Margin = new Thickness(3f, 2f, 3f, 2f)
                    }
                }
            };
        }
    }
}
