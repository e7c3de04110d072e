/*
 * A decorator that keeps background, border brush, border thickness, corner radius and padding as
 * registered properties, and sizes its one content child inside the padding and border thickness
 * added together. Measure and arrange each run the base implementation first. When content exists
 * and can be measured, that result is replaced by the LayoutUtility result for the child with the
 * combined inset; otherwise the base size is returned unchanged.
 */
namespace Zenrovik.UModeler.UI.Controls
{
    using Zenrovik.UModeler.UI.Data;
    using Zenrovik.UModeler.UI.Controls.Extensions;

    public class Border : Decorator
    {
        /// <summary>
        /// The brushes and CornerRadius use the Render flag, while BorderThickness and Padding use
        /// the Layout flag. Only those two Layout values enter OnMeasure and OnArrange below.
        /// </summary>
        public static readonly UIElementProperty BackgroundProperty = UIElementProperty.Register<Border, Brush>(nameof(Background), FrameworkElementPropertyFlags.Render);

        public static readonly UIElementProperty BorderBrushProperty = UIElementProperty.Register<Border, Brush>(nameof(BorderBrush), FrameworkElementPropertyFlags.Render);

        public static readonly UIElementProperty BorderThicknessProperty = UIElementProperty.Register<Border, Thickness>(nameof(BorderThickness), FrameworkElementPropertyFlags.Layout);

        public static readonly UIElementProperty CornerRadiusProperty = UIElementProperty.Register<Border, Thickness>(nameof(CornerRadius), FrameworkElementPropertyFlags.Render);

        public static readonly UIElementProperty PaddingProperty = UIElementProperty.Register<Border, Thickness>(nameof(Padding), FrameworkElementPropertyFlags.Layout);
       

        public Brush Background
        {
            get { return (Brush)this.GetValue(BackgroundProperty);  }
            set { this.SetValue(BackgroundProperty, value); }
        }

        public Brush BorderBrush
        {
            get { return (Brush)this.GetValue(BorderBrushProperty); }
            set { this.SetValue(BorderBrushProperty, value); }
        }

        public Thickness BorderThickness
        {
            get { return (Thickness)this.GetValue(BorderThicknessProperty); }
            set { this.SetValue(BorderThicknessProperty, value); }
        }

        public Thickness CornerRadius
        {
            get { return (Thickness)this.GetValue(CornerRadiusProperty); }
            set { this.SetValue(CornerRadiusProperty, value); }
        }

        public Thickness Padding
        {
            get { return (Thickness)this.GetValue(PaddingProperty); }
            set { this.SetValue(PaddingProperty, value); }
        }

        protected override Size OnMeasure(Size availableSize)
        {
            // The base result is kept only as a fallback, for when there is no content or the
            // content reports that it cannot be measured.
            Size size = base.OnMeasure(availableSize);

            FrameworkElement child = this.Content;
            if (child != null && child.CanMeasure())
            {
                // Padding and BorderThickness are joined into one Thickness with the + operator,
                // so both shrink the space offered to the child.
                return LayoutUtility.MeasureSize(child, availableSize, this.Padding + this.BorderThickness);
            }

            return size;
        }

        protected override Size OnArrange(Size availableSize)
        {
            Size size = base.OnArrange(availableSize);

            FrameworkElement child = this.Content;
            if (child != null && child.CanMeasure())
            {
                // Arrange uses the same combined inset as measure, so the child is placed in the
                // area it was measured for.
                return LayoutUtility.ArrangeSize(child, availableSize, this.Padding + this.BorderThickness);
            }
            return size;
        }

    }
}
