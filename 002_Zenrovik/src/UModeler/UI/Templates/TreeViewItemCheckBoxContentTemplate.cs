/*
 * Draws the expand arrow of a tree view item: a ToggleButton template that returns an image whose
 * style swaps between two foldout icons as the button's IsChecked changes.
 */
using Zenrovik.UModeler.UI.UnityEngineBridge;
using Zenrovik.UModeler.UI.Controls;
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Templates
{
    internal class TreeViewItemCheckBoxContentTemplate : ContentTemplate
    {
        /// <summary>
        /// Only true and false have triggers, so a null IsChecked matches neither trigger and this
        /// style leaves ImageSource unset.
        /// </summary>
        private static readonly Style imageStyle = new Style(typeof(Image))
        {
            Triggers =
            {
                new DataTrigger("IsChecked", true)
                {
                    SourceType = SourceType.TemplatedParent,
                    Setters ={ {Image.ImageSourceProperty, new BuiltInIconPath("IN_foldout_on") } }
                },
                new DataTrigger("IsChecked", false)
                {
                    SourceType = SourceType.TemplatedParent,
                    Setters = { { Image.ImageSourceProperty, new BuiltInIconPath("IN_foldout") } }
                }
            }
        };

        /// <summary>
        /// One shared instance, which TreeViewItemContentTemplate assigns to its expand toggle.
        /// </summary>
        public static TreeViewItemCheckBoxContentTemplate Default { get; } = new TreeViewItemCheckBoxContentTemplate();

        public TreeViewItemCheckBoxContentTemplate()
            : base(typeof(ToggleButton))
        {
        }

        protected override FrameworkElement OnCreate(ContentControl templatedParent)
        {
            return new Image() { Style = imageStyle };
        }
    }
}
