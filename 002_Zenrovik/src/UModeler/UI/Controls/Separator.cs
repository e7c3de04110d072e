/*
 * A plain element that stores the settings of a separator line: orientation (vertical by default),
 * thickness (1 by default), padding, and foreground and background brushes. Orientation, thickness
 * and padding use the Layout flag and the brushes use the Render flag. This class defines no
 * measure, arrange or drawing code of its own.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using Zenrovik.UModeler.UI.Data;

    public class Separator : FrameworkElement
    {
        public static readonly UIElementProperty OrientationProperty = UIElementProperty.Register<Separator, Orientation>(nameof(Orientation), Orientation.Vertical, FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty PaddingProperty = UIElementProperty.Register<Separator, Thickness>(nameof(Padding), FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty ForegroundProperty = UIElementProperty.Register<Separator, Brush>(nameof(Foreground), FrameworkElementPropertyFlags.Render);

        public static readonly UIElementProperty BackgroundProperty = UIElementProperty.Register<Separator, Brush>(nameof(Background), FrameworkElementPropertyFlags.Render);

        /// <summary>
        /// A single float for the line thickness, unlike the per-side Thickness value used for
        /// Padding.
        /// </summary>
        public static readonly UIElementProperty ThicknessProperty = UIElementProperty.Register<Separator, float>(nameof(Thickness), 1.0f, FrameworkElementPropertyFlags.Layout);

        public Orientation Orientation
        {
            get { return (Orientation)this.GetValue(OrientationProperty); }
            set { this.SetValue(OrientationProperty, value); }
        }

        public float Thickness
        {
            get { return (float)this.GetValue(ThicknessProperty); }
            set { this.SetValue(ThicknessProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)this.GetValue(ForegroundProperty); }
            set { this.SetValue(ForegroundProperty, value); }
        }

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty); }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); }
        }
    }
}
