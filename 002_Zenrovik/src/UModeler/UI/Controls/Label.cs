/*
 * Exposes a label's text and its display settings as registered element properties. Changing the
 * text, padding or wrapping is flagged as affecting layout. Changing alignment or trimming is
 * flagged as affecting rendering only.
 */
using Zenrovik.UModeler.UI.Data;

namespace Zenrovik.UModeler.UI.Controls
{
    /// <summary>
    /// Only declares properties and their CLR wrappers; no drawing or measuring code is in this
    /// class.
    /// </summary>
    public class Label : FrameworkElement
    {
        public static readonly UIElementProperty TextProperty = UIElementProperty.RegisterString<Label>(nameof(Text), FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// The only property here registered with an explicit default, which is Left.
        /// </summary>
        public static readonly UIElementProperty TextAlignmentProperty = UIElementProperty.Register<Label, HorizontalAlignment>(nameof(TextAlignment), HorizontalAlignment.Left, FrameworkElementPropertyFlags.Render);
        /// <summary>
        /// Padding carries the Layout flag because it changes the space the text needs, not just
        /// how it is drawn.
        /// </summary>
        public static readonly UIElementProperty PaddingProperty = UIElementProperty.Register<Label, Thickness>(nameof(Padding), FrameworkElementPropertyFlags.Layout);
        /// <summary>
        /// Trimming and wrapping are both plain bools, but only wrapping is registered as a layout
        /// change; trimming is render-only.
        /// </summary>
        public static readonly UIElementProperty TextTrimmingProperty = UIElementProperty.Register<Label, bool>(nameof(TextTrimming), FrameworkElementPropertyFlags.Render);
        public static readonly UIElementProperty TextWrappingProperty = UIElementProperty.Register<Label, bool>(nameof(TextWrapping), FrameworkElementPropertyFlags.Layout);

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public HorizontalAlignment TextAlignment
        {
            get { return (HorizontalAlignment)GetValue(TextAlignmentProperty); }
            set { SetValue(TextAlignmentProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)GetValue(PaddingProperty); }
            set { SetValue(PaddingProperty, value); }
        }

        public bool TextTrimming
        {
            get { return (bool)GetValue(TextTrimmingProperty); }
            set { SetValue(TextTrimmingProperty, value); }
        }

        public bool TextWrapping
        {
            get { return (bool)GetValue(TextWrappingProperty); }
            set { SetValue(TextWrappingProperty, value); }
        }
    }
}
