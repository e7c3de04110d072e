/*
 * A brush that paints one colour.
 */
namespace Zenrovik.UModeler.UI.Data
{
    public sealed class SolidColorBrush : Brush
    {
        /// <summary>
        /// Registers the colour under the name Color; the Color accessors go through GetValue and
        /// SetValue with this registration rather than a backing field.
        /// </summary>
        public static readonly UIElementProperty ColorProperty = UIElementProperty.Register<SolidColorBrush, Color>(nameof(Color));

        public Color Color
        {
            get => (Color)this.GetValue(ColorProperty);
            set => this.SetValue(ColorProperty, value);
        }

        public static SolidColorBrush FromColor(Color color)
        {
            return new SolidColorBrush { Color = color };
        }
    }
}
